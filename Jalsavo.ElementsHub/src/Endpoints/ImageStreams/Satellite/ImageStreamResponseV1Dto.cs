namespace Jalsavo.ElementsHub.Endpoints.ImageStreams.Satellite
{
    /// <summary>
    /// Response after starting or querying an image stream.
    /// </summary>
    public class ImageStreamResponseV1Dto
    {
        /// <summary>
        /// Device identifier.
        /// </summary>
        public required string DeviceId { get; set; }

        /// <summary>
        /// Source identifier for which the stream runs on.
        /// </summary>
        public required string SourceKey { get; set; }

        /// <summary>
        /// Exposure time in milliseconds.
        /// </summary>
        public double? ExposureTimeMilliseconds { get; set; }

        /// <summary>
        /// Scale factor for image resizing.
        /// </summary>
        public double ScaleFactor { get; set; } = 1.0;

        /// <summary>
        /// Output MIME type.
        /// </summary>
        public string MimeType { get; set; } = "image/png";

        /// <summary>
        /// JPEG quality (0.0-1.0).
        /// </summary>
        public double Quality { get; set; } = 0.85;

        /// <summary>
        /// Timestamp when the stream was started.
        /// </summary>
        public DateTimeOffset StartedAt { get; set; }

        /// <summary>
        /// Current status of the stream.
        /// </summary>
        public string Status { get; set; } = "active";
    }
}
