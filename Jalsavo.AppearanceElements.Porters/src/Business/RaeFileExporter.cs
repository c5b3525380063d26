using Jalsavo.AppearanceElements.Porters.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Converters;
using Jalsavo.Sdk.Porter.Business;
using Newtonsoft.Json;
using PeterO.Cbor;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// Writes measurements as RAE files. Each measurement becomes its generic DTO and then a dictionary
/// tree; the trees are gathered under "measurements" beside the "language". The binary form is that
/// map as CBOR, GZip compressed; the JSON form is the same map as JSON, with file contents in base64.
/// </summary>
public class RaeFileExporter
{
    /// <summary>
    /// Exports measurements to the RAE binary form.
    /// </summary>
    /// <param name="measurements">The measurements with their meta information.</param>
    /// <param name="options">The export options.</param>
    /// <returns>One result per measurement and the file content.</returns>
    public async Task<(IEnumerable<ExportResult>, byte[])> ExportMeasurementsToByteArray(
        IEnumerable<MeasurementComponentMetaTuple> measurements, RaeBinaryExportOptions options)
    {
        var (results, content) = ToContent(measurements, options.Language, options.IncludeFiles);
        var cbor = CBORObject.FromObject(content).EncodeToBytes();

        return (results, await CompressionHelper.CompressGZip(cbor, options.CompressionLevel));
    }

    /// <summary>
    /// Exports measurements to the RAE JSON form.
    /// </summary>
    /// <param name="measurements">The measurements with their meta information.</param>
    /// <param name="options">The export options.</param>
    /// <returns>One result per measurement and the JSON document.</returns>
    public Task<(IEnumerable<ExportResult>, string)> ExportMeasurementsToJsonString(
        IEnumerable<MeasurementComponentMetaTuple> measurements, RaeJsonExportOptions options)
    {
        var (results, content) = ToContent(measurements, options.Language, options.IncludeFiles);

        return Task.FromResult<(IEnumerable<ExportResult>, string)>((results, JsonConvert.SerializeObject(content)));
    }

    /// <summary>
    /// Builds the file content. A measurement that can't be converted is left out and reported as failed.
    /// </summary>
    private static (List<ExportResult>, Dictionary<string, object?>) ToContent(
        IEnumerable<MeasurementComponentMetaTuple> measurements, string? language, bool includeFiles)
    {
        var results = new List<ExportResult>();
        var trees = new List<object?>();

        foreach (var measurement in measurements)
        {
            var result = new ExportResult { MeasurementIdentifier = measurement.Meta?.MeasurementIdentifier };

            try
            {
                // The DTO is a copy, so removing file contents leaves the measurement untouched.
                var dto = measurement.ToGenericDto()!;
                if (!includeFiles)
                {
                    RemoveFileContents(dto.Component);
                }

                trees.Add(dto.ToDictionary());
                result.Successful = true;
            }
            catch (Exception exception)
            {
                result.Exception = exception;
            }

            results.Add(result);
        }

        return (results, new Dictionary<string, object?> { ["language"] = language, ["measurements"] = trees });
    }

    private static void RemoveFileContents(MeasurementComponentGenericDto? component)
    {
        if (component == null)
        {
            return;
        }

        if (component.Data is FileBinaryDataGenericDto file)
        {
            file.BinaryData = null;
        }

        component.Components?.ForEach(RemoveFileContents);
    }
}
