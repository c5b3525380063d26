using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;
using Xunit;

namespace Jalsavo.ElementsHub.Tests.SeltaVex;

public class SystemCheckServiceTests
{
    /// <summary>
    /// "minimum" is a string in GiB: 0 always passes, 100000 fails, and ErrorIsWarning turns that
    /// failure into a warning.
    /// </summary>
    [Theory]
    [InlineData("0", false, SystemCheckStatus.Passed)]
    [InlineData("100000", false, SystemCheckStatus.Failed)]
    [InlineData("100000", true, SystemCheckStatus.Warning)]
    public async Task MemoryCheck_ComparesMemoryWithRequiredGiB(string required, bool errorIsWarning,
        SystemCheckStatus expected)
    {
        var check = new FreeMemoryCheck
        {
            Options = new SystemCheckOptions { ErrorIsWarning = errorIsWarning, Options = { { "minimum", required } } }
        };

        var (status, _) = await check.Run();

        Assert.Equal(expected, status);
    }
}
