using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.Sdk.Porter.Business;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.DataVault;

public class TypeSerializationHelperTests
{
    [Fact]
    public void TwoArgumentGenerics_KeepBothArgumentsInTheirShortNames()
    {
        // Same first argument, different second one: two registrations, two short names.
        TypeSerializationHelper.AddCustomSerialization<Dictionary<string, ImportResult>>(_ => "a", _ => "import");
        TypeSerializationHelper.AddCustomSerialization<Dictionary<string, ExportResult>>(_ => "b", _ => "export");

        // A type string written with separately bracketed arguments is cleaned to the same short name.
        var read = Task.Run(() => TypeSerializationHelper.DeserializeValue("b",
            "System.Collections.Generic.Dictionary`2[[System.String]], [[Jalsavo.Sdk.Porter.Business.ExportResult, " +
            "Jalsavo.AppearanceElements.Porters, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]"));

        Assert.True(read.Wait(TimeSpan.FromSeconds(5)), "CleanTypeString did not finish");
        Assert.Equal("export", read.Result);
    }
}
