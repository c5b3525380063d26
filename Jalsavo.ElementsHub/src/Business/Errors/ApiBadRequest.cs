/*
 * Builds a 400 Bad Request MVC result whose body is the shared error payload, made from either an
 * error-code enum or a ready string code.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.ElementsHub.Business.Errors;

public class ApiBadRequest : BadRequestObjectResult
{
    public ApiBadRequest(ErrorCodes errorCode, object value) : base(ErrorResponseHelper.CreateError(HttpStatusCode.BadRequest, ErrorHelpers.ExtractErrorNumber(errorCode), value))
    {
    }

    public ApiBadRequest(string errorCode, object value) : base(ErrorResponseHelper.CreateError(HttpStatusCode.BadRequest, errorCode, value))
    {
    }
}
