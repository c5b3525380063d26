using System.Runtime.CompilerServices;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

/// <summary>
/// DTO for device calibration information with enhanced status.
/// </summary>
public record CalibrationInfoV1Dto
{
    /// <summary>
    /// Gets the calibration key identifier.
    /// </summary>
    public required string CalibrationKey { get; init; }

    /// <summary>
    /// Gets the timestamp of the last calibration.
    /// </summary>
    public DateTimeOffset? LastCalibrationTime { get; init; }

    /// <summary>
    /// Gets the calibration status.
    /// </summary>
    public required CalibrationStatusV1Dto Status { get; init; }

    /// <summary>
    /// Gets the configured recommended calibration interval in seconds, if available.
    /// </summary>
    public int? RecommendedIntervalSeconds { get; init; }
    
    /// <summary>
    /// Gets the overdue days in seconds, if available.
    /// </summary>
    public int? OverdueIntervalDaysSeconds { get; init; }
}
