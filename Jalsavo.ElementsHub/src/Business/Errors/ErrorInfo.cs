/*
 * Describes one error as sent to HTTP clients: status, code, message, optional exception type and
 * trace, a nested inner error and extra details.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalsavo.ElementsHub.Business.Errors;

public record ErrorInfo
{
  public required int HttpStatusCode { get; init; }

  public required string ErrorCode { get; init; }

  /// <summary>
  /// Computed on every read from ErrorCode, and null when the code is empty.
  /// </summary>
  public string? ErrorUrl => !string.IsNullOrEmpty(ErrorCode) ? $"https://id.errors.example/{ErrorCode}" : null;

  public required string Message { get; init; }

  public string? ExceptionType { get; init; }

  public string? StackTrace { get; init; }

  public ErrorInfo? InnerError { get; init; }

  public Dictionary<string, object>? Details { get; init; }
}
