namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// Defines error codes for device operations in the Jalsavo SDK.
/// </summary>
public enum DeviceSdkErrorCodes
{
    /// <summary>
    /// Raised when the device was found but is not currently resolvable or accessible (for example the library cannot
    /// open or find the device node), so a connection attempt failed because the device is not available at the time
    /// of the operation. This signals the device could not be opened or located by the underlying runtime rather
    /// than a device-specific state restriction; check that the device is powered on, its native library and driver
    /// are loadable, and that the device process is operational.
    /// </summary>
    E6UnableToConnectDeviceNotAvailable,

    /// <summary>
    /// Raised when a request is made to instantiate or operate on a device type that has not been registered
    /// with the SDK. Register the device implementation before attempting to create or connect to devices of that class.
    /// </summary>
    E7UnableToCreateDeviceClassNotRegistered,

    /// <summary>
    /// Raised when a caller attempts to connect an AvailableDevice directly. AvailableDevice entries are only
    /// lightweight discovery descriptors and cannot be opened; connect the corresponding ConnectedDevice represented
    /// by that discovery result instead.
    /// </summary>
    E9ConnectingToAvailableDeviceForbidden,

    /// <summary>
    /// Raised when a disconnect/process operation was requested for an operation that doesn’t exist or has already 
    /// been cancelled. 
    /// </summary>
    E10DisconnectCancelledDeviceNotAvailable,

    /// <summary>
    /// Raised when an operation is requested for a device that is only in the 'available' state (scanned/discovered 
    /// but not connected or otherwise allowed to perform that operation). 
    /// </summary>
    E11OperationNotAllowedForAvailableDevice,

    /// <summary>
    /// Raised when a request is made to instantiate or operate on a device scanner type that has not been registered
    /// with the SDK. Register the device scanner implementation before attempting to create or connect to devices of that class.
    /// </summary>
    E12UnableToCreateDeviceScannerClassNotRegistered,

    /// <summary>
    /// Raised when the requested image stream does not exist.
    /// </summary>
    E37ImageStreamNotFound,

    /// <summary>
    /// Raised when the connection to a found device could not be established, e.g. its hardware was not located.
    /// </summary>
    DeviceConnectionFailed,
}
