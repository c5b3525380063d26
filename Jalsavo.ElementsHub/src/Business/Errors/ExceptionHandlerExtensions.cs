/*
 * Adds GlobalExceptionHandlerMiddleware to the pipeline; it only catches exceptions from
 * components registered after it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Jalsavo.ElementsHub.Business.Errors;

public static class ExceptionHandlerExtensions
{
  public static IApplicationBuilder UseGlobalExceptionHandler(this IApplicationBuilder app)
  {
    return app.UseMiddleware<GlobalExceptionHandlerMiddleware>();
  }
}
