using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Converters;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.DataVault;

public class GenericDictionaryConvertersTests
{
    private class Reading
    {
        public int? Count { get; set; }
        public MeasurementTypes? Type { get; set; }
        public decimal Amount { get; set; }
        public Guid Id { get; set; }
        public Dictionary<string, double>? Labels { get; set; }
    }

    [Fact]
    public void FromDictionary_RestoresNullableDecimalGuidAndDictionaryValuesAsToDictionaryWritesThem()
    {
        var id = Guid.NewGuid();
        // Keys are lower case while properties are Pascal case. "number" must map to the enum, and
        // object-keyed dictionaries must become Dictionary<string, double>.
        var values = new Dictionary<string, object?>
        {
            ["count"] = 3, ["type"] = "number", ["amount"] = 1.5m, ["id"] = id,
            ["labels"] = new Dictionary<object?, object?> { ["a"] = 1.5 }
        };

        var reading = (Reading)GenericDictionaryConverters.FromDictionary(values, typeof(Reading))!;

        Assert.Equal(3, reading.Count);
        Assert.Equal(MeasurementTypes.Number, reading.Type);
        Assert.Equal(1.5m, reading.Amount);
        Assert.Equal(id, reading.Id);
        Assert.Equal(new Dictionary<string, double> { ["a"] = 1.5 }, reading.Labels);
    }
}
