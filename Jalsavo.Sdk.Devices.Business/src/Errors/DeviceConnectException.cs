using System;

namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// DeviceConnectException
/// </summary>
/// <seealso cref="DeviceException" />
public class DeviceConnectException : DeviceException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceConnectException"/> class
    /// </summary>
    public DeviceConnectException(string errorCode, ExceptionCategory category) : base(errorCode, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceConnectException"/> class
    /// </summary>
    public DeviceConnectException(string errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceConnectException"/> class
    /// </summary>
    public DeviceConnectException(Enum errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceConnectException"/> class
    /// </summary>
    public DeviceConnectException(string errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceConnectException"/> class
    /// </summary>
    /// <param name="errorCode">An error code which maps to a documented error in the SDK's API documentation</param>
    /// <param name="message">The exception message</param>
    /// <param name="innerException">The exception that is the cause of the current exception, or a null reference</param>
    /// <param name="category">The error category</param>
    public DeviceConnectException(Enum errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }
}
