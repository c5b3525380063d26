using Jalsavo.DataVault.Entities.Helpers;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.DataVault;

public class RecordHelperTests
{
    private class Target
    {
        public string Name { get; set; } = "";
        /// <summary>
        /// A get-only property that Apply has to skip; it keeps answering 1 whatever the source
        /// holds.
        /// </summary>
        public int Count => 1;
    }

    private class Source
    {
        public string Name { get; set; } = "";
        public int Count { get; set; }
    }

    [Fact]
    public void Apply_SetsWritablePropertiesAndSkipsReadOnlyOnes()
    {
        var target = new Target().Apply(new Source { Name = "a", Count = 5 });

        Assert.Equal(("a", 1), (target.Name, target.Count));
    }
}
