namespace Jalsavo.ElementsHub.Endpoints.ImageStreams.Satellite
{
    /// <summary>
    /// Optional parameters for starting an image stream.
    /// </summary>
    public class StartImageStreamRequestV1Dto
    {
        /// <summary>
        /// Exposure time in milliseconds. If null, uses device default.
        /// </summary>
        /// <example>100</example>
        public double? ExposureTimeMilliseconds { get; set; }

        /// <summary>
        /// Scale factor for image resizing (0.1 to 1.0). Default is 1.0 (no scaling).
        /// </summary>
        public double? ScaleFactor { get; set; }

        /// <summary>
        /// Output MIME type (image/png, image/jpeg, image/bmp). Default is image/png.
        /// </summary>
        public string? MimeType { get; set; }

        /// <summary>
        /// JPEG quality (0.0-1.0). Only applicable when MimeType is image/jpeg.
        /// </summary>
        public double? Quality { get; set; }
    }
}
