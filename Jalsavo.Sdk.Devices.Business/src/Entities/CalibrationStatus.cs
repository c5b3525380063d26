namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// Represents the calibration state of a device.
/// </summary>
public enum CalibrationStatus
{
    /// <summary>
    /// The device has no calibration.
    /// </summary>
    NotCalibrated,

    /// <summary>
    /// The device calibration is valid.
    /// </summary>
    CalibrationValid,

    /// <summary>
    /// A new calibration is recommended.
    /// </summary>
    CalibrationRecommended,

    /// <summary>
    /// The device calibration is overdue.
    /// </summary>
    CalibrationOverdue,
}
