namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// Defines error codes grouping device-related operations exceptions.
/// </summary>
/// <remarks>
/// This services shares error codes with the Core Device SDK project for some of the core actions that can be performed.
/// Errors in the range E1-E5 (included) are reserved for the core SDK that can be used by any implementing hosting application. 
/// </remarks>
/// <example>
/// Example of core action error: unable to connect to a device, so it cannot proceed with the attempted operation.
/// </example>
public enum DevicesSdkErrorCodes
{
    /// <summary>
    /// Error code for unable to load calibration.
    /// </summary>
    E28CalibrationNotFound,
}
