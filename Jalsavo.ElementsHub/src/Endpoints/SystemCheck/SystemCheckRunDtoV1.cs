/*
 * Client shape of a system-check run and its results.
 */
namespace Jalsavo.ElementsHub.Endpoints.SystemCheck;

public record SystemCheckRunDtoV1
{
    public bool Passed { get; init; }

    public IList<SystemCheckResultDtoV1> Runs { get; } = new List<SystemCheckResultDtoV1>();
}
