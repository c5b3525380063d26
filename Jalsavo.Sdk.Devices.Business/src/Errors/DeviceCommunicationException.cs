using System;

namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// DeviceCommunicationException
/// </summary>
/// <seealso cref="DeviceException" />
public class DeviceCommunicationException : DeviceException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCommunicationException"/> class
    /// </summary>
    public DeviceCommunicationException(string errorCode, ExceptionCategory category) : base(errorCode, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCommunicationException"/> class
    /// </summary>
    public DeviceCommunicationException(string errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCommunicationException"/> class
    /// </summary>
    public DeviceCommunicationException(Enum errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCommunicationException"/> class
    /// </summary>
    public DeviceCommunicationException(string errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCommunicationException"/> class
    /// </summary>
    /// <param name="errorCode">An error code which maps to a documented error in the SDK's API documentation</param>
    /// <param name="message">The exception message</param>
    /// <param name="innerException">The exception that is the cause of the current exception, or a null reference</param>
    /// <param name="category">The error category</param>
    public DeviceCommunicationException(Enum errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }
}
