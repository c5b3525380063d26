using System;

namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// Exception thrown when device disconnection fails
/// </summary>
public class DeviceDisconnectException : DeviceException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDisconnectException"/> class
    /// </summary>
    public DeviceDisconnectException(string errorCode, ExceptionCategory category) : base(errorCode, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDisconnectException"/> class
    /// </summary>
    public DeviceDisconnectException(string errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDisconnectException"/> class
    /// </summary>
    public DeviceDisconnectException(Enum errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDisconnectException"/> class
    /// </summary>
    public DeviceDisconnectException(string errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDisconnectException"/> class
    /// </summary>
    public DeviceDisconnectException(Enum errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }
}
