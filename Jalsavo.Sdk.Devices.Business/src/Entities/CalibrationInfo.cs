/*
 * Decides the calibration status of one calibration key from when it was last done and two
 * optional age limits, measured against the current UTC time. The result is a snapshot, so
 * UpdateStatus must be called again as time passes.
 */
namespace Jalsavo.Sdk.Devices.Business.Entities
{
    public class CalibrationInfo
    {
        public required string CalibrationKey { get; init; }
        public DateTimeOffset? LastCalibrationTime { get; set; }
        public CalibrationStatus Status { get; set; }
        public TimeSpan? RecommendedInterval { get; set; }
        public TimeSpan? OverdueInterval { get; set; }

        public void UpdateStatus()
        {
            if (!LastCalibrationTime.HasValue)
            {
                Status = CalibrationStatus.NotCalibrated;
                return;
            }

            var timeSinceLastCalibration = DateTimeOffset.UtcNow - LastCalibrationTime.Value;

            // Overdue is checked before recommended, so it wins when both limits have passed. For
            // example, with a 30-day recommended and 60-day overdue interval, an age of 45 days
            // gives CalibrationRecommended and 60 days gives CalibrationOverdue, since the
            // comparison is >=. With neither interval set, any calibrated entry is
            // CalibrationValid.
            if (OverdueInterval.HasValue && timeSinceLastCalibration >= OverdueInterval.Value)
            {
                Status = CalibrationStatus.CalibrationOverdue;
            }
            else if (RecommendedInterval.HasValue && timeSinceLastCalibration >= RecommendedInterval.Value)
            {
                Status = CalibrationStatus.CalibrationRecommended;
            }
            else
            {
                Status = CalibrationStatus.CalibrationValid;
            }
        }
    }
}
