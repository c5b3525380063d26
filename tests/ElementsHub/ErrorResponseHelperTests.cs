using System.Net;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Errors;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.ElementsHub;

/// <summary>
/// The status a device error category answers with, for the errors the SDK and devices throw.
/// </summary>
public class ErrorResponseHelperTests
{
    /// <summary>
    /// One row per exception category, so a category added without a row has no tested status.
    /// </summary>
    [Theory]
    [InlineData(ExceptionCategory.InvalidRequestData, HttpStatusCode.BadRequest)]
    [InlineData(ExceptionCategory.NotAvailable, HttpStatusCode.NotFound)]
    [InlineData(ExceptionCategory.Unauthorized, HttpStatusCode.Forbidden)]
    [InlineData(ExceptionCategory.NotAllowed, HttpStatusCode.Conflict)]
    [InlineData(ExceptionCategory.DependencyNotMet, HttpStatusCode.FailedDependency)]
    [InlineData(ExceptionCategory.ServiceUnavailable, HttpStatusCode.ServiceUnavailable)]
    [InlineData(ExceptionCategory.Timeout, HttpStatusCode.GatewayTimeout)]
    [InlineData(ExceptionCategory.TechnicalIssue, HttpStatusCode.InternalServerError)]
    public void DeviceErrorsAnswerWithTheirCategorysStatus(ExceptionCategory category, HttpStatusCode status)
    {
        var response = ErrorResponseHelper.CreateErrorResponse(new DeviceConnectException("E8", "Unable to connect.", category));

        Assert.Equal((int)status, response.StatusCode);
        // The body keeps the exception's own code and message whatever the category; only the
        // status depends on it.
        var error = Assert.IsType<ErrorInfo>(response.Value);
        Assert.Equal("E8", error.ErrorCode);
        Assert.Equal("Unable to connect.", error.Message);
    }
}
