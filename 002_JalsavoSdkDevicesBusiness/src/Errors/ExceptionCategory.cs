namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// Describes coarse semantic buckets used to group exceptions for consistent mapping to client-visible responses.
/// </summary>
public enum ExceptionCategory
{
    /// <summary>
    /// Category could not be determined or the exception type is not recognized.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// The caller supplied malformed or out-of-band input data.
    /// </summary>
    InvalidRequestData = 1,

    /// <summary>
    /// The request was malformed or parameters are invalid.
    /// </summary>
    InvalidRequest = 2,

    /// <summary>
    /// Requested resource or state is not currently avaliable.
    /// </summary>
    NotAvailable = 3,

    /// <summary>
    /// Operation is not permitted in the current state.
    /// </summary>
    NotAllowed = 4,

    /// <summary>
    /// A required dependent resource or external component is unavailable or failed dependency validation.
    /// </summary>
    DependencyNotMet = 5,

    /// <summary>
    /// An application-level dependency required to fulfil the request could not be satisfied.
    /// </summary>
    ApplicationDependenciesNotMet = 6,

    /// <summary>
    /// Indicates a hardware or OS-level error during device interaction.
    /// </summary>
    HardwareError = 7,

    /// <summary>
    /// Operation exceeded the allowed time window.
    /// </summary>
    Timeout = 8,

    /// <summary>
    /// Remote service or subsystem is currently unavailable (e.g., storage, controller unreachable).
    /// </summary>
    ServiceUnavailable = 9,
}
