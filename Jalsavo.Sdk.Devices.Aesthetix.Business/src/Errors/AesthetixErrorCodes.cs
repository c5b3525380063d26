namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;

/// <summary>
/// Defines error codes for Aesthetix device operations. The numbers are shared with the other error code enums of the
/// SDK, so numbers taken there are left out here.
/// </summary>
public enum AesthetixErrorCodes
{
    /// <summary>
    /// Raised when a scan is started while the kernel is already being started by another scan.
    /// </summary>
    E13UnableToStartMultipleKernelScans,

    /// <summary>
    /// Raised when stopping a running scan failed.
    /// </summary>
    E14ErrorWhileStoppingTheScan,

    /// <summary>
    /// Raised when the HALCON directory the kernel needs cannot be found.
    /// </summary>
    E18HalconDirectoryNotFound,

    /// <summary>
    /// Raised when the Aesthetix kernel executable cannot be found, so the kernel cannot be started.
    /// </summary>
    E19AesthetixExeNotFound,

    /// <summary>
    /// Raised when the mock device cannot find the measurement file it measures from.
    /// </summary>
    E20UnableToFindMockFile,

    /// <summary>
    /// Raised when a measurement is triggered without any metric group key.
    /// </summary>
    E27NoMetricGroupKeySpecified,

    /// <summary>
    /// Raised when the requested calibration does not exist.
    /// </summary>
    E28CalibrationNotFound,

    /// <summary>
    /// Raised when the device did not finish a calibration in time.
    /// </summary>
    E29CalibrationTimeout,

    /// <summary>
    /// Raised when the kernel did not start in time.
    /// </summary>
    E32KernelStartTimeout,

    /// <summary>
    /// Raised when the licence of the kernel could not be updated.
    /// </summary>
    E33UnableToUpdateLicense,

    /// <summary>
    /// Raised when images are requested while the image stream is not set up for them.
    /// </summary>
    E34ImagesNotSupported,

    /// <summary>
    /// Raised when an image operation is requested on a stream other than the Aesthetix image stream.
    /// </summary>
    E35AesthetixImageStreamRequired,

    /// <summary>
    /// Raised when an image is requested while the image stream (live view) is not active.
    /// </summary>
    E36ImageStreamNotActive,

    /// <summary>
    /// Raised when the device hardware cannot be reached through the kernel.
    /// </summary>
    E38UnableToCommunicateWithHardware,

    /// <summary>
    /// Raised when the device did not return a measurement in time.
    /// </summary>
    E39MeasurementTimeout,

    /// <summary>
    /// Raised when the device finished a measurement but returned no result.
    /// </summary>
    E40DeviceReturnedEmptyResult,

    /// <summary>
    /// Raised when no image was received from the device.
    /// </summary>
    E41NoImageReceived,
}
