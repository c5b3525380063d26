namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// The single member has value 0, which is also the default of this enum.
    /// </summary>
    public enum ErrorCodes
    {
        E24UnableToCaptureFrameAfterRetries
    }
}
