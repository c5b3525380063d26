/*
 * Builds a 500 MVC result carrying the shared error payload, taking an error-code enum or string,
 * a message and optional extra details.
 */
using System.Collections.Generic;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.ElementsHub.Business.Errors;

public class ApiInternalServerError : ObjectResult
{
    public ApiInternalServerError(ErrorCodes errorCode, object message, Dictionary<string, object> details = null )
        : base(ErrorResponseHelper.CreateError(HttpStatusCode.InternalServerError, ErrorHelpers.ExtractErrorNumber(errorCode), message, details))
    {
        // ObjectResult, unlike the bad-request and not-found bases, fixes no status code of its
        // own, so 500 is set here.
        StatusCode = 500;
    }

    public ApiInternalServerError(string errorCode, object message, Dictionary<string, object> details = null) 
        : base(ErrorResponseHelper.CreateError(HttpStatusCode.InternalServerError, errorCode, message, details))
    {
        StatusCode = 500;
    }
}
