/*
 * Handles an uploaded RAE measurement file. The endpoint buffers the whole upload into memory and
 * hands the bytes to the importer, which returns import results and measurements. Both sequences
 * are turned into lists and returned with the file name and byte count. A missing or empty upload
 * returns 400 before anything is read. An IOException returns 400 with its message, and any other
 * exception returns 500.
 */
using Microsoft.AspNetCore.Mvc;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.Sdk.Porter.Business;

namespace Jalsavo.ElementsHub.Endpoints.Measurements;

/// <summary>
///     Controller for handling measurement file decoding operations.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Tags("Measurements")]
[Route("v{version:apiVersion}/measurements")]
public class MeasurementsV1Controller(
    RaeFileImporter raeFileImporter,
    ILogger<MeasurementsV1Controller> logger) : ControllerBase
{
    /// <summary>
    ///     Decodes an RAE measurement file and returns the measurement data.
    /// </summary>
    /// <param name="file">The RAE file to decode (multipart/form-data)</param>
    /// <returns>Decoded measurement data and import results</returns>
    [Log]
    [ErrorResponse]
    [HttpPost("decode")]
    [ProducesResponseType(typeof(DecodedMeasurementResponse), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> DecodeRaeFile(IFormFile? file)
    {
        // A null file or a zero-length file is rejected here, so the importer never sees empty
        // input.
        if (file == null || file.Length == 0) return BadRequest(new { error = "No file uploaded" });

        try
        {
            // Read the file stream
            await using var stream = new MemoryStream();
            await file.CopyToAsync(stream);
            // ToArray copies the buffered bytes, so the array is still usable after the stream is
            // disposed at the end of this block.
            var fileBytes = stream.ToArray();

            logger.LogInformation("Decoding RAE file: {FileName}, Size: {Size} bytes", file.FileName, fileBytes.Length);

            // Import measurements from byte array
            var (importResults, measurements) =
                await raeFileImporter.ImportMeasurementsFromByteArray(fileBytes);

            var response = new DecodedMeasurementResponse
            {
                FileName = file.FileName,
                FileSize = fileBytes.Length,
                ImportResults = importResults.ToList(),
                Measurements = measurements.ToList()
            };

            // This counts the sequence the importer returned, not the list built for the response.
            logger.LogInformation("Successfully decoded RAE file. Found {Count} measurements", measurements.Count());

            return Ok(response);
        }
        catch (IOException ioEx)
        {
            logger.LogError(ioEx, "Failed to decode RAE file: {FileName}", file.FileName);
            // An IOException is treated as a malformed upload, so it maps to 400 and the exception
            // message is appended to the error text.
            return BadRequest(new { error = "Invalid RAE file: " + ioEx.Message });
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error decoding RAE file: {FileName}", file.FileName);
            // Any other failure maps to 500, and the exception message is returned in the details
            // field.
            return StatusCode(500, new { error = "An error occurred while decoding the file", details = ex.Message });
        }
    }
}
