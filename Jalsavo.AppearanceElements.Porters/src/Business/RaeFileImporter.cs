using Jalsavo.AppearanceElements.Porters.Base;
using Jalsavo.AppearanceElements.Porters.Base.CBOR;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Converters;
using Jalsavo.Sdk.Porter.Business;
using PeterO.Cbor;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// Reads RAE files as <see cref="RaeFileExporter"/> writes them, in the binary or the JSON form.
/// </summary>
public class RaeFileImporter
{
    /// <summary>
    /// Imports the measurements of an RAE file.
    /// </summary>
    /// <param name="data">The file content.</param>
    /// <returns>One result per measurement and the measurements that could be read.</returns>
    /// <exception cref="IOException">The data is not an RAE file.</exception>
    public async Task<(IEnumerable<ImportResult> importResults, IEnumerable<MeasurementComponentMetaTuple> componentAndMetaList)>
        ImportMeasurementsFromByteArray(byte[] data)
    {
        List<object> measurements;

        try
        {
            // The binary form starts with the GZip magic number; anything else is read as the JSON form.
            var isBinary = data.Length > 1 && data[0] == 0x1F && data[1] == 0x8B;
            var cbor = isBinary
                ? CBORObject.DecodeFromBytes(await CompressionHelper.UncompressGZip(data))
                : CBORObject.FromJSONBytes(data);

            measurements = (List<object>)((Dictionary<string, object>)CborHelper.ConvertToDictionary(cbor))["measurements"];
        }
        catch (Exception exception)
        {
            throw new IOException("The data is not an RAE file.", exception);
        }

        var importResults = new List<ImportResult>();
        var componentAndMetaList = new List<MeasurementComponentMetaTuple>();

        foreach (var measurement in measurements)
        {
            try
            {
                var dto = (MeasurementComponentMetaTupleGenericDto?)GenericDictionaryConverters.FromDictionary(
                    (Dictionary<string, object?>)measurement, typeof(MeasurementComponentMetaTupleGenericDto));
                var tuple = dto.ToEntity()!;

                componentAndMetaList.Add(tuple);
                importResults.Add(new ImportResult { Successful = true, MeasurementIdentifier = tuple.Meta?.MeasurementIdentifier });
            }
            catch (Exception exception)
            {
                importResults.Add(new ImportResult { Successful = false, ErrorMessage = exception.Message });
            }
        }

        return (importResults, componentAndMetaList);
    }
}
