using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ImageStreams.Satellite;
using Jalsavo.ElementsHub.Host;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Services.DevicesImageStreaming;
using System.Linq;

namespace Jalsavo.ElementsHub.Endpoints.ImageStreams
{
    /// <summary>
    /// Routes are versioned through the URL segment, e.g.
    /// "v1/devices/Cam01/image-streams/main/start".
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Tags("ImageStreams")]
    [Route("v{version:apiVersion}/devices/{deviceId}/image-streams")]
    public class ImageStreamsV1Controller : ControllerBase
    {
        private readonly IDevicesImageStreamingService _streamingService;

        public ImageStreamsV1Controller(IDevicesImageStreamingService streamingService) => _streamingService = streamingService;

        /// <summary>
        /// Starts a new image stream for the specified device and source. Image streaming allows you to stream device images continuously at configurable exposure time, scale factor, mime type, and quality. The stream is identified by the unique combination of deviceId and sourceKey.
        /// </summary>
        /// <param name="deviceId">Device identifier. To find available devices, use: GET v1/devices</param>
        /// <param name="sourceKey">Device source identifier. To find available sources for a device, use: GET v1/devices/{deviceId}/sources</param>
        /// <param name="request">Optional streaming configuration parameters</param>
        /// <returns></returns>
        [HttpPost("{sourceKey}/start")]
        [ProducesResponseType(typeof(ImageStreamResponseV1Dto), 200, "application/json")]
        [ProducesResponseType(typeof(ErrorInfo), 404, "application/json")]
        [Log]
        public ActionResult<ImageStreamResponseV1Dto> StartStream(string deviceId, string sourceKey, [FromBody] StartImageStreamRequestV1Dto? request = null)
        {
            // Device ids are lower-cased before every service call, so ids that differ only in
            // case address the same stream. Source keys are passed through unchanged and are
            // therefore case-sensitive as far as this controller is concerned.
            var lowerDeviceId = deviceId.ToLowerInvariant();

            try
            {
                // A missing body yields nulls for every setting, leaving the service to apply its
                // own defaults.
                var imageStream = _streamingService.StartStream(
                    lowerDeviceId, 
                    sourceKey,
                    request?.ExposureTimeMilliseconds,
                    request?.ScaleFactor,
                    request?.MimeType,
                    request?.Quality);
                
                // The status is always reported as "active", since a stream that the service
                // returns here has just been started.
                var response = new ImageStreamResponseV1Dto
                {
                    DeviceId = imageStream.DeviceId,
                    SourceKey = imageStream.SourceKey,
                    ExposureTimeMilliseconds = imageStream.ExposureTimeMilliseconds,
                    ScaleFactor = imageStream.ScaleFactor,
                    MimeType = imageStream.MimeType,
                    Quality = imageStream.Quality,
                    StartedAt = imageStream.StartedAt,
                    Status = "active"
                };
                
                return Ok(response);
            }
            catch (Sdk.Devices.Business.Errors.DeviceException ex)
            {
                // Every device error is mapped to 404, whatever its cause, carrying the service's
                // error code and message.
                return new ApiNotFound(ex.ErrorCode.ToString(), ex.Message);
            }
        }

        /// <summary>
        /// Stops an active image stream for the specified device and source.
        /// </summary>
        /// <param name="deviceId">Device identifier. To find available devices, use: GET v1/devices</param>
        /// <param name="sourceKey">Device source identifier. To find available sources for a device, use: GET v1/devices/{deviceId}/sources</param>
        /// <returns></returns>
        [HttpDelete("{sourceKey}")]
        [ProducesResponseType(typeof(bool), 200, "application/json")]
        [ProducesResponseType(typeof(ErrorInfo), 404, "application/json")]
        [Log]
        public ActionResult<bool> StopStream(string deviceId, string sourceKey)
        {
            var lowerDeviceId = deviceId.ToLowerInvariant();

            var stopResult = _streamingService.StopStream(lowerDeviceId, sourceKey);

            // The stop call only reports found or not found, so a false result is turned into the
            // stream-not-found error.
            if (!stopResult) return new ApiNotFound(ErrorCodes.E37ImageStreamNotFound, $"Image stream for device '{lowerDeviceId}' and source '{sourceKey}' not found.");

            return Ok(true);
        }

        /// <summary>
        /// Reconfigures an already active stream without stopping it. This is useful for example for changing exposure time or scale factor dynamically for adaptive streaming.
        /// </summary>
        /// <param name="deviceId">Device identifier. To find available devices, use: GET v1/devices</param>
        /// <param name="sourceKey">Device source identifier. To find available sources for a device, use: GET v1/devices/{deviceId}/sources</param>
        /// <param name="request">New streaming configuration parameters</param>
        /// <returns></returns>
        [HttpPost("{sourceKey}/configure")]
        [ProducesResponseType(typeof(ImageStreamResponseV1Dto), 200, "application/json")]
        [ProducesResponseType(typeof(ErrorInfo), 404, "application/json")]
        [Log]
        public ActionResult<ImageStreamResponseV1Dto> ConfigureStream(string deviceId,
            string sourceKey,
            [FromBody] ConfigureImageStreamRequestV1Dto request)
        {
            var lowerDeviceId = deviceId.ToLowerInvariant();

            try
            {
                // Null fields in the request are passed on as null; the request DTO describes them
                // as keeping the stream's current values.
                var imageStream = _streamingService.ConfigureStream(
                    lowerDeviceId,
                    sourceKey,
                    request.ExposureTimeMilliseconds,
                    request.ScaleFactor,
                    request.MimeType,
                    request.Quality);

                var response = new ImageStreamResponseV1Dto
                {
                    DeviceId = imageStream.DeviceId,
                    SourceKey = imageStream.SourceKey,
                    ExposureTimeMilliseconds = imageStream.ExposureTimeMilliseconds,
                    ScaleFactor = imageStream.ScaleFactor,
                    MimeType = imageStream.MimeType,
                    Quality = imageStream.Quality,
                    StartedAt = imageStream.StartedAt,
                    Status = "active"
                };

                return Ok(response);
            }
            catch (Sdk.Devices.Business.Errors.DeviceException ex)
            {
                return new ApiNotFound(ex.ErrorCode.ToString(), ex.Message);
            }
        }

        /// <summary>
        /// Gets a single snapshot image from the active stream.
        /// </summary>
        /// <param name="deviceId">Device identifier. To find available devices, use: GET v1/devices</param>
        /// <param name="sourceKey">Device source identifier. To find available sources for a device, use: GET v1/devices/{deviceId}/sources</param>
        /// <returns></returns>
        [HttpGet("{sourceKey}/snapshot")]
        [ProducesBinaryResponseType(200, "application/octet-stream", "image/png", "image/jpeg", "image/bmp")]
        [ProducesResponseType(typeof(ErrorInfo), 404, "application/json")]
        [Log]
        public async Task<ActionResult<byte[]>> GetSnapshot(string deviceId, string sourceKey)
        {
            var lowerDeviceId = deviceId.ToLowerInvariant();

            try
            {
                var (imageBytes, mimeType) = await _streamingService.GetSnapshot(lowerDeviceId, sourceKey);

                // The content type is set from the mime type the service returns with the image,
                // so the client sees the stream's actual output format rather than a fixed one.
                Response.ContentType = mimeType;
                return Ok(imageBytes);
            }
            catch (Sdk.Devices.Business.Errors.DeviceException ex)
            {
                // Unlike the other actions, the error code is passed here without converting it to
                // a string first.
                return new ApiNotFound(ex.ErrorCode, ex.Message);
            }
        }

        /// <summary>
        /// Streams images continuously using Server-Sent Events (SSE). Each event contains a base64-encoded image.
        /// </summary>
        /// <param name="deviceId">Device identifier. To find available devices, use: GET v1/devices</param>
        /// <param name="sourceKey">Device source identifier. To find available sources for a device, use: GET v1/devices/{deviceId}/sources</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpGet("{sourceKey}/stream")]
        [Produces("text/event-stream")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ErrorInfo), 404, "application/json")]
        public async Task StreamImages(string deviceId, string sourceKey, CancellationToken cancellationToken = default)
        {
            var lowerDeviceId = deviceId.ToLowerInvariant();

            var stream = _streamingService.GetStream(lowerDeviceId, sourceKey);

            // The 404 must be decided before any SSE headers or bytes go out; once streaming
            // starts the status code can no longer change, so later failures are reported as
            // "event: error" messages instead.
            if (stream == null)
            {
                Response.StatusCode = StatusCodes.Status404NotFound;
                Response.ContentType = "application/json";
                await Response.WriteAsJsonAsync(new Business.Errors.ErrorInfo
                {
                    ErrorCode = ErrorCodes.E37ImageStreamNotFound.ExtractErrorNumber(),
                    Message = $"Image stream for device '{lowerDeviceId}' and source '{sourceKey}' not found. Start the stream first.",
                    HttpStatusCode = StatusCodes.Status404NotFound
                }, cancellationToken);
                return;
            }

            // These headers keep proxies and browsers from caching or closing the event stream
            // between frames.
            Response.ContentType = "text/event-stream";
            Response.Headers.Append("Cache-Control", "no-cache");
            Response.Headers.Append("Connection", "keep-alive");

            try
            {
                // The enumeration ends when the service stops yielding or the request token is
                // cancelled, so the connection stays open for as long as the stream produces
                // images.
                await foreach (var (imageBytes, mimeType, timestamp) in _streamingService.StreamImages(lowerDeviceId, sourceKey, cancellationToken))
                {
                    var base64Image = Convert.ToBase64String(imageBytes);
            
                    // Each frame is one SSE event: a single "data:" line holding a hand-built JSON
                    // object, ended by a blank line ("\n\n"). Values are interpolated without JSON
                    // escaping, so a mime type with quotes would corrupt the event. The timestamp
                    // uses the round-trip "O" format, e.g. "2024-01-02T03:04:05.0000000+00:00".
                    var eventData = $"data: {{\"mimeType\":\"{mimeType}\",\"image\":\"{base64Image}\",\"timestamp\":\"{timestamp:O}\"}}\n\n";
                    await Response.WriteAsync(eventData, cancellationToken);
                    // Flushing after every frame pushes the image to the client at once instead of
                    // waiting for the response buffer to fill.
                    await Response.Body.FlushAsync(cancellationToken);
                }
            }
            catch (Sdk.Devices.Business.Errors.DeviceException ex)
            {
                // Errors after streaming has begun are sent as a named "error" event so clients
                // can tell them apart from image events; the response status stays 200.
                var errorData = $"event: error\ndata: {{\"errorCode\":\"{ex.ErrorCode}\",\"message\":\"{ex.Message}\"}}\n\n";
                await Response.WriteAsync(errorData, cancellationToken);
                await Response.Body.FlushAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Expected when client disconnects or stream is stopped
            }
            catch (Exception ex)
            {
                // Any other failure is also reported in-band as an error event, this time without
                // an error code.
                var errorData = $"event: error\ndata: {{\"message\":\"{ex.Message}\"}}\n\n";
                await Response.WriteAsync(errorData, cancellationToken);
                await Response.Body.FlushAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Gets information about all active image streams for the specified device.
        /// </summary>
        /// <param name="deviceId">Device identifier. To find available devices, use: GET v1/devices</param>
        /// <returns></returns>
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<ImageStreamResponseV1Dto>), 200, "application/json")]
        [Log]
        public ActionResult<IEnumerable<ImageStreamResponseV1Dto>> GetActiveStreams(string deviceId)
        {
            var lowerDeviceId = deviceId.ToLowerInvariant();
            // The service returns streams for every device; only the requested device's streams
            // are kept, compared without regard to case. An unknown device gives an empty list
            // with 200, not 404.
            var result = _streamingService.GetAllStreams()
                .Where(s => s.DeviceId.Equals(lowerDeviceId, StringComparison.OrdinalIgnoreCase))
                .Select(s => new ImageStreamResponseV1Dto
                {
                    DeviceId = s.DeviceId,
                    SourceKey = s.SourceKey,
                    ExposureTimeMilliseconds = s.ExposureTimeMilliseconds,
                    ScaleFactor = s.ScaleFactor,
                    MimeType = s.MimeType,
                    Quality = s.Quality,
                    StartedAt = s.StartedAt,
                    Status = "active"
                });

            return Ok(result);
        }
    }
}
