using System;

namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// Exception thrown when device calibration operations fail
/// </summary>
public class DeviceCalibrationException : DeviceException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCalibrationException"/> class
    /// </summary>
    public DeviceCalibrationException(string errorCode, ExceptionCategory category) : base(errorCode, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCalibrationException"/> class
    /// </summary>
    public DeviceCalibrationException(string errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCalibrationException"/> class
    /// </summary>
    public DeviceCalibrationException(Enum errorCode, string message, ExceptionCategory category) : base(errorCode, message, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCalibrationException"/> class
    /// </summary>
    public DeviceCalibrationException(string errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCalibrationException"/> class
    /// </summary>
    public DeviceCalibrationException(Enum errorCode, string message, Exception? innerException, ExceptionCategory category) : base(errorCode, message, innerException, category) { }
}
