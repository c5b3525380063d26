namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// Error codes of the IdInline device; the number in each name is the code reported.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary> A tare was asked for without a device configuration. </summary>
        E21NoDeviceSelected,

        /// <summary> A measurement was asked for on a device configuration without ROI locations. </summary>
        E22NoRoiLocationsSet,

        /// <summary> A calculation step found the buffers of an earlier step missing, or could not fill its own. </summary>
        E23MeasurementDataMissing,

        /// <summary> No camera frame came after several retries. </summary>
        E24UnableToCaptureFrameAfterRetries,

        /// <summary> Alignment found no edge in an ID ROI. </summary>
        E25NoEdgeFound
    }
}
