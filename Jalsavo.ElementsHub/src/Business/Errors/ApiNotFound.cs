/*
 * Builds a 404 Not Found MVC result holding the shared error payload, from an error-code enum
 * reduced to its number or a string code.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.ElementsHub.Business.Errors;

public class ApiNotFound : NotFoundObjectResult
{
    public ApiNotFound(ErrorCodes errorCode, object value) : base(ErrorResponseHelper.CreateError(HttpStatusCode.NotFound, ErrorHelpers.ExtractErrorNumber(errorCode), value))
    {
    }

    public ApiNotFound(string errorCode, object value) : base(ErrorResponseHelper.CreateError(HttpStatusCode.NotFound, errorCode, value))
    {
    }
}
