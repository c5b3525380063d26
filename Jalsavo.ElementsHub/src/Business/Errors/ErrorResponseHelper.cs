/*
 * Builds ErrorInfo values and HTTP error responses either from exceptions or from a status, code
 * and message. An exception is read in steps: the HTTP status comes from the DeviceException
 * category, the code from the DeviceException or from the Data entry "ErrorCode", and the message
 * has any code prefix removed. The remaining Data entries become details, and inner exceptions
 * become nested ErrorInfo values built the same way.
 */
using Microsoft.AspNetCore.Mvc;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Errors;
using System.Net;

namespace Jalsavo.ElementsHub.Business.Errors;

public static class ErrorResponseHelper
{
  /// <summary>
  /// A message that is already an ErrorInfo is returned as it is, which ignores httpStatusCode,
  /// errorCode and details. A null message becomes an empty string.
  /// </summary>
  public static ErrorInfo CreateError(HttpStatusCode httpStatusCode, string errorCode, object? message, Dictionary<string, object>? details = null)
  {
    if (message is ErrorInfo errorInfo)
    {
      return errorInfo;
    }
    return new ErrorInfo
    {
      HttpStatusCode = (int)httpStatusCode,
      ErrorCode = errorCode,
      Message = message?.ToString() ?? "",
      ExceptionType = null,
      StackTrace = null,
      InnerError = null,
      Details = details
    };
  }

  public static ObjectResult CreateErrorResponse(Exception exception)
  {
    var errorInfo = CreateErrorFromException(exception);

    return new ObjectResult(errorInfo)
    {
      StatusCode = errorInfo.HttpStatusCode
    };
  }

  /// <summary>
  /// Used by CreateErrorResponse, so the outer error's status follows the category mapping in
  /// ExtractHttpStatusCode.
  /// </summary>
  private static ErrorInfo CreateErrorFromException(Exception exception)
  {
    var statusCode = ExtractHttpStatusCode(exception);
    return CreateErrorFromException(exception, (int)statusCode);
  }

  /// <summary>
  /// Inner errors are built recursively with status 0, so only the outermost ErrorInfo carries a
  /// real HTTP status. The stack trace is never filled in.
  /// </summary>
  public static ErrorInfo CreateErrorFromException(Exception exception, int httpStatusCode)
  {
    return new ErrorInfo
    {
      HttpStatusCode = httpStatusCode,
      ErrorCode = ExtractErrorCode(exception),
      Message = ExtractMessage(exception),
      ExceptionType = exception.GetType().Name,
      StackTrace = null,
      InnerError = exception.InnerException != null ? CreateErrorFromException(exception.InnerException, 0) : null,
      Details = ExtractDetails(exception)
    };
  }

  /// <summary>
  /// Any exception that is not a DeviceException yields 500. For a DeviceException the category
  /// picks the status; for example, NotAllowed gives 409 Conflict and Timeout gives 504. Categories
  /// not listed fall back to 500.
  /// </summary>
  public static HttpStatusCode ExtractHttpStatusCode(Exception exception)
  {
    if (exception is not DeviceException domainException)
    {
      return HttpStatusCode.InternalServerError;
    }

    return domainException.Category switch
    {
      ExceptionCategory.Validation => HttpStatusCode.BadRequest,
      ExceptionCategory.Input => HttpStatusCode.BadRequest,
      ExceptionCategory.InvalidRequestData => HttpStatusCode.BadRequest,
      ExceptionCategory.InvalidRequest => HttpStatusCode.BadRequest,
      ExceptionCategory.NotSupported => HttpStatusCode.BadRequest,
      ExceptionCategory.NotFound => HttpStatusCode.NotFound,
      ExceptionCategory.NotAvailable => HttpStatusCode.NotFound,
      ExceptionCategory.Unauthorized => HttpStatusCode.Forbidden,
      ExceptionCategory.NotAllowed => HttpStatusCode.Conflict,
      ExceptionCategory.Business => HttpStatusCode.FailedDependency,
      ExceptionCategory.DependencyNotMet => HttpStatusCode.FailedDependency,
      ExceptionCategory.ApplicationDependenciesNotMet => HttpStatusCode.FailedDependency,
      ExceptionCategory.DeviceEcosystem => HttpStatusCode.FailedDependency,
      ExceptionCategory.HardwareError => HttpStatusCode.FailedDependency,
      ExceptionCategory.Measurement => HttpStatusCode.FailedDependency,
      ExceptionCategory.Operational => HttpStatusCode.FailedDependency,
      ExceptionCategory.Communication => HttpStatusCode.ServiceUnavailable,
      ExceptionCategory.ServiceUnavailable => HttpStatusCode.ServiceUnavailable,
      ExceptionCategory.Device => HttpStatusCode.InternalServerError,
      ExceptionCategory.UserIo => HttpStatusCode.InternalServerError,
      ExceptionCategory.TechnicalIssue => HttpStatusCode.InternalServerError,
      ExceptionCategory.Timeout => HttpStatusCode.GatewayTimeout,
      ExceptionCategory.Configuration => HttpStatusCode.ServiceUnavailable,
      ExceptionCategory.Unknown => HttpStatusCode.InternalServerError,
      _ => HttpStatusCode.InternalServerError
    };
  }

  private static string ExtractErrorCode(Exception exception)
  {
    if (exception is DeviceException domainException)
    {
      return domainException.ErrorCode;
    }

    // Other exceptions may carry their code in Data under "ErrorCode". A null value there and a
    // missing entry both fall back to the code built from E30EmptyErrorCode.
    if (exception.Data.Contains("ErrorCode"))
    {
      return exception.Data["ErrorCode"]?.ToString() ?? ErrorHelpers.ExtractErrorNumber(ErrorCodes.E30EmptyErrorCode);
    }

    return ErrorHelpers.ExtractErrorNumber(ErrorCodes.E30EmptyErrorCode);
  }

  private static string ExtractMessage(Exception exception)
  {
    if (exception is DeviceException domainException)
    {
      var message = exception.Message;
      // A DeviceException message may begin with its own code. With ErrorCode "E12" and message
      // "E12: port busy", the prefix "E12: " is cut, leaving "port busy"; other messages pass
      // unchanged.
      var errorCodePrefix = $"{domainException.ErrorCode}: ";

      if (message.StartsWith(errorCodePrefix))
      {
        return message.Substring(errorCodePrefix.Length);
      }

      return message;
    }

    return exception.Message;
  }

  private static Dictionary<string, object>? ExtractDetails(Exception exception)
  {
    // Returns null rather than an empty dictionary when Data is empty, or when "ErrorCode" was its
    // only entry, because that key is already reported as ErrorCode.
    if (exception.Data.Count == 0)
    {
      return null;
    }

    var details = new Dictionary<string, object>();

    foreach (var key in exception.Data.Keys)
    {
      if (key.ToString() != "ErrorCode")
      {
        details[key.ToString() ?? ""] = exception.Data[key]!;
      }
    }

    return details.Count > 0 ? details : null;
  }
}
