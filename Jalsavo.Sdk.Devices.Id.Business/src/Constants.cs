namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary> The constants. </summary>
    public class Constants
    {
        /// <summary>
        /// The id inline device class.
        /// </summary>
        public const string IdInlineDeviceClass = "id-inline";

        /// <summary>
        /// The timeout.
        /// </summary>
        public const int Timeout = 5000;
    }
}
