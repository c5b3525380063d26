using System.Text;
using System.Text.Json;
using Jalsavo.AppearanceElements.Porters.Base.CBOR;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.Sdk.Porter.Business;
using PeterO.Cbor;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.DataVault;

public class RaeFileTests
{
    /// <summary>
    /// Arbitrary bytes that the round trip must return unchanged, byte for byte.
    /// </summary>
    private static readonly byte[] FileBytes = [0x89, 0x50, 0x4E, 0x47, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3];

    /// <summary>
    /// A composite measurement as the devices build it: numbers, arrays, a file and nested metadata.
    /// </summary>
    private static MeasurementComponentMetaTuple CreateMeasurement(byte[]? file = null) => new()
    {
        Component = new MeasurementComponent
        {
            Identifier = "m-1",
            Version = 2,
            SourceIdentifier = "DblL0004",
            Name = "IdInline Result",
            Type = MeasurementTypes.Composite,
            Timestamp = new DateTimeOffset(2026, 12, 14, 5, 0, 0, TimeSpan.Zero),
            Source = new MeasurementSource { DeviceIdentifier = "id-inline-1", LocationName = "Lab" },
            Components =
            [
                new() { Name = "haze.id:avg", Type = MeasurementTypes.Number, Data = new SingleMeasurementData { Value = 0.9 } },
                new()
                {
                    Name = "roi.rect.id.haze",
                    Type = MeasurementTypes.NumberWithUnit,
                    Data = new SingleMeasurementData { Value = new[] { 0.9, 0.92, 0.96 } },
                    Metadata = new Metadata { Unit = "%", Environment = new MeasurementComponent { Name = "temperature" } },
                },
                new() { Name = "counts", Type = MeasurementTypes.Collection, Data = new SingleMeasurementData { Value = new List<int> { 1, 2 } } },
                new() { Name = "labels", Type = MeasurementTypes.Collection, Data = new SingleMeasurementData { Value = new Dictionary<string, double> { ["a"] = 1.5 } } },
                new()
                {
                    Name = "image.id",
                    Type = MeasurementTypes.File,
                    Data = new FileBinaryData { BinaryData = file ?? FileBytes, MimeType = "image/png", FileIdentifier = "image" },
                },
            ],
        },
        Meta = new MeasurementMeta
        {
            MeasurementIdentifier = "measurement-1",
            MeasurementType = MeasurementTypes.Composite,
            Index = 3,
            Tags = ["gloss", "haze"],
            SourceTimestamp = new DateTimeOffset(2026, 12, 14, 4, 0, 0, TimeSpan.Zero),
        },
    };

    /// <summary>
    /// JSON goes through a UTF-8 string, and the binary path takes the compression level. Any
    /// failed result fails the test with its exception text.
    /// </summary>
    private static async Task<byte[]> Export(MeasurementComponentMetaTuple measurement, bool json,
        ExportCompressionLevel level = ExportCompressionLevel.Balanced)
    {
        var exporter = new RaeFileExporter();
        IEnumerable<ExportResult> results;
        byte[] data;
        if (json)
        {
            (results, var text) = await exporter.ExportMeasurementsToJsonString([measurement],
                new RaeJsonExportOptions { Language = "en-US", IncludeFiles = true });
            data = Encoding.UTF8.GetBytes(text);
        }
        else
        {
            (results, data) = await exporter.ExportMeasurementsToByteArray([measurement],
                new RaeBinaryExportOptions { Language = "en-US", IncludeFiles = true, CompressionLevel = level });
        }

        Assert.All(results, result => Assert.True(result.Successful, result.Exception?.ToString()));
        return data;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ExportThenImport_GivesEqualComponentsAndMeta(bool json)
    {
        var measurement = CreateMeasurement();

        var (results, measurements) = await new RaeFileImporter().ImportMeasurementsFromByteArray(await Export(measurement, json));

        var imported = Assert.Single(measurements);
        Assert.True(Assert.Single(results).Successful);
        // Comparing JSON forms checks the whole tree, nested metadata included, without Equals on
        // the entities.
        Assert.Equal(JsonSerializer.Serialize(measurement), JsonSerializer.Serialize(imported));
        // Values come back with their own types, not as generic lists.
        Assert.IsType<double[]>(((SingleMeasurementData)imported.Component.Components[1].Data).Value);
        Assert.IsType<List<int>>(((SingleMeasurementData)imported.Component.Components[2].Data).Value);
        Assert.Equal(FileBytes, ((FileBinaryData)imported.Component.Components[4].Data).BinaryData);
    }

    [Theory]
    [InlineData(ExportCompressionLevel.High)]
    [InlineData(ExportCompressionLevel.Highest)]
    public async Task EachCompressionLevel_GivesCompressedValidFile(ExportCompressionLevel level)
    {
        // The values i * i % 13 repeat every 13 bytes, so 20000 bytes must compress below 5000.
        var measurement = CreateMeasurement(Enumerable.Range(0, 20000).Select(i => (byte)(i * i % 13)).ToArray());

        var data = await Export(measurement, json: false, level: level);

        Assert.True(data.Length < 5000, $"{level} wrote {data.Length} bytes");
        // A higher level compresses no worse than the balanced one.
        var balanced = await Export(measurement, json: false);
        Assert.True(data.Length <= balanced.Length, $"{level} wrote {data.Length} bytes, Balanced {balanced.Length}");
        var (_, measurements) = await new RaeFileImporter().ImportMeasurementsFromByteArray(data);
        Assert.Equal(20000, ((FileBinaryData)Assert.Single(measurements).Component.Components[4].Data).BinaryData!.Length);
    }

    [Fact]
    public void CborNumbers_KeepIntegersAsIntegers()
    {
        // 5,000,000,000 is above int.MaxValue of 2,147,483,647, so it must come back as long,
        // while 3 stays int.
        var map = CBORObject.NewMap().Add("index", 3).Add("size", 5_000_000_000L).Add("ratio", 0.5);

        var values = (Dictionary<string, object>)CborHelper.ConvertToDictionary(map);

        Assert.Equal(3, Assert.IsType<int>(values["index"]));
        Assert.Equal(5_000_000_000L, Assert.IsType<long>(values["size"]));
        Assert.Equal(0.5, Assert.IsType<double>(values["ratio"]));
    }

    /// <summary>
    /// Neither input is RAE, one text and one short binary, and both must fail the same way.
    /// </summary>
    public static TheoryData<byte[]> NotRaeInputs() => new()
    {
        "hello, not an RAE file"u8.ToArray(),
        new byte[] { 0x1F, 0x8B, 0x08, 0x00, 0x42, 0x42 },
    };

    [Theory]
    [MemberData(nameof(NotRaeInputs))]
    public async Task NotRaeInput_ThrowsIOException(byte[] data)
    {
        // The decode endpoint answers an IOException with 400.
        await Assert.ThrowsAsync<IOException>(() => new RaeFileImporter().ImportMeasurementsFromByteArray(data));
    }

    [Fact]
    public async Task UnreadableMeasurement_IsFailedImportResult_ThatSerializes()
    {
        // An unknown type fails only that measurement, and its serialized result carries the type
        // name in Pascal case.
        var data = "{\"measurements\":[{\"component\":{\"type\":\"noSuchType\"}}]}"u8.ToArray();

        var (results, measurements) = await new RaeFileImporter().ImportMeasurementsFromByteArray(data);

        Assert.Empty(measurements);
        Assert.False(Assert.Single(results).Successful);
        // The decode endpoint returns the results through System.Text.Json.
        Assert.Contains("NoSuchType", JsonSerializer.Serialize(results.ToList()));
    }
}
