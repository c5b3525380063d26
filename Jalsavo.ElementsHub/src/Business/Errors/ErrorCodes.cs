/*
 * Error codes whose StringValue attributes carry the display label for each code.
 */
using EnumExtensions;

namespace Jalsavo.ElementsHub.Business.Errors;

public enum ErrorCodes
{
    /// <summary>
    /// The underlying values run from 0 to 11 in declaration order and do not match the E-numbers
    /// in the labels. For example, E8UnableToConnectToDevice is 5, so stored integers must be
    /// mapped through the enum, not read as E-numbers.
    /// </summary>
    [StringValue("E1 - Device scan not found")] E1DeviceScanNotFound = 00,
    [StringValue("E2 - Device scan property not found")] E2DeviceScanPropertyNotFound = 01,
    [StringValue("E3 - Available device not found")] E3AvailableDeviceNotFound = 02,
    [StringValue("E4 - Device property not found")] E4DevicePropertyNotFound = 03,
    [StringValue("E5 - Connected device not found")] E5ConnectedDeviceNotFound = 04,
    [StringValue("E8 - Unable to connect to device")] E8UnableToConnectToDevice = 05,
    [StringValue("E15 - Measurement trigger not found")] E15MeasurementTriggerNotFound = 06,
    [StringValue("E16 - Container format not recognized")] E16ContainerFormatNotRecognized = 07,
    [StringValue("E28 - Calibration not found")] E28CalibrationNotFound = 08,
    [StringValue("E30 - Empty Error Code - Please Investigate!")] E30EmptyErrorCode = 09,
    [StringValue("E31 - This is a test error")] E31DemoError = 10,
    [StringValue("E37 - Image stream not found")] E37ImageStreamNotFound = 11,
}
