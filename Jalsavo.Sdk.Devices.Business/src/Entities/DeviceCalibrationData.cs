/*
 * Keeps one device's calibration records in a dictionary keyed by calibration key. It creates or
 * updates entries as calibrations are recorded and recomputes their statuses through
 * CalibrationInfo.UpdateStatus.
 */
namespace Jalsavo.Sdk.Devices.Business.Entities
{
    public class DeviceCalibrationData
    {
        public required string DeviceSerialNumber { get; init; }
        public required string DeviceClass { get; init; }
        public Dictionary<string, CalibrationInfo> Calibrations { get; set; } = new Dictionary<string, CalibrationInfo>();

        public void RecordCalibration(string calibrationKey, DateTimeOffset calibrationTime, TimeSpan? recommendedInterval = null, TimeSpan? overdueInterval = null)
        {
            // A new key gets an entry holding the given intervals. A null key makes the dictionary
            // lookup throw.
            if (!Calibrations.ContainsKey(calibrationKey))
            {
                Calibrations[calibrationKey] = new CalibrationInfo
                {
                    CalibrationKey = calibrationKey,
                    RecommendedInterval = recommendedInterval,
                    OverdueInterval = overdueInterval
                };
            }

            // A null interval leaves the stored one as it is, so a later call without intervals
            // keeps the earlier limits. A non-null one replaces it.
            if (recommendedInterval.HasValue)
            {
                Calibrations[calibrationKey].RecommendedInterval = recommendedInterval;
            }

            if (overdueInterval.HasValue)
            {
                Calibrations[calibrationKey].OverdueInterval = overdueInterval;
            }

            // The time is set before UpdateStatus, because the status is derived from it.
            Calibrations[calibrationKey].LastCalibrationTime = calibrationTime;
            Calibrations[calibrationKey].UpdateStatus();
        }

        /// <summary>
        /// Recomputes every entry against the current time, since the stored statuses go stale.
        /// </summary>
        public void UpdateAllStatuses()
        {
            foreach (var calibrationInfo in Calibrations.Values)
            {
                calibrationInfo.UpdateStatus();
            }
        }
    }
}
