namespace Jalsavo.ElementsHub.Endpoints.ImageStreams.Satellite
{
    /// <summary>
    /// Request to reconfigure an already active image stream.
    /// </summary>
    public class ConfigureImageStreamRequestV1Dto
    {
        /// <summary>
        /// New exposure time in milliseconds. If null, uses existing value.
        /// </summary>
        public double? ExposureTimeMilliseconds { get; set; }

        /// <summary>
        /// New scale factor for image resizing (0.1 to 1.0). If null, uses existing value.
        /// </summary>
        public double? ScaleFactor { get; set; }

        /// <summary>
        /// New output MIME type (image/png, image/jpeg, image/bmp). If null, uses existing value.
        /// </summary>
        public string? MimeType { get; set; }

        /// <summary>
        /// New JPEG quality (0.0 to 1.0). Only applies when MimeType is image/jpeg. If null, uses existing value.
        /// </summary>
        public double? Quality { get; set; }
    }
}
