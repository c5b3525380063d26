/*
 * Wraps the rest of the request pipeline and logs any exception it throws. If no response has been
 * sent yet, it writes a JSON ErrorInfo with the status mapped from the exception.
 */
using Microsoft.AspNetCore.Http;
using System.Text.Json;

namespace Jalsavo.ElementsHub.Business.Errors;

public class GlobalExceptionHandlerMiddleware
{
  private readonly RequestDelegate _next;
  private readonly ILogger<GlobalExceptionHandlerMiddleware> _logger;

  public GlobalExceptionHandlerMiddleware(
    RequestDelegate next,
    ILogger<GlobalExceptionHandlerMiddleware> logger)
  {
    _next = next;
    _logger = logger;
  }

  public async Task InvokeAsync(HttpContext context)
  {
    try
    {
      await _next(context);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "An unhandled exception occurred while processing the request.");
      // A response already under way can take no error body; the server then aborts it.
      if (context.Response.HasStarted) throw;
      await HandleExceptionAsync(context, exception);
    }
  }

  private async Task HandleExceptionAsync(HttpContext context, Exception exception)
  {
    var response = context.Response;
    response.ContentType = "application/json";

    var statusCode = ErrorResponseHelper.ExtractHttpStatusCode(exception);
    // Status and content type are set before the body is written, because headers go out with the
    // first bytes of the body.
    response.StatusCode = (int)statusCode;

    var errorInfo = ErrorResponseHelper.CreateErrorFromException(exception, (int)statusCode);

    // Properties are written in camelCase, and null ones such as StackTrace, InnerError or an
    // empty-code ErrorUrl are left out of the JSON.
    var options = new JsonSerializerOptions
    {
      PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
      WriteIndented = true,
      DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };
    
    var jsonResponse = JsonSerializer.Serialize(errorInfo, options);
    await response.WriteAsync(jsonResponse);
  }
}
