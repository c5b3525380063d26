/*
 * Client shape of one system-check result, where Details is optional.
 */
namespace Jalsavo.ElementsHub.Endpoints.SystemCheck;

public record SystemCheckResultDtoV1
{
    public required int RunIdentifier { get; init; }
    public required string Status { get; init; }
    public string? Details { get; init; }
}
