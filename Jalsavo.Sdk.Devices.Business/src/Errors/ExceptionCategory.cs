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

    /// <summary>
    /// The supplied data failed validation.
    /// </summary>
    Validation = 10,

    /// <summary>
    /// The supplied input could not be used.
    /// </summary>
    Input = 11,

    /// <summary>
    /// Requested resource could not be found.
    /// </summary>
    NotFound = 12,

    /// <summary>
    /// The caller is not authorized to perform the operation.
    /// </summary>
    Unauthorized = 13,

    /// <summary>
    /// A business rule prevented the operation.
    /// </summary>
    Business = 14,

    /// <summary>
    /// Communication with the device or a dependent component failed.
    /// </summary>
    Communication = 15,

    /// <summary>
    /// The device reported or caused the error.
    /// </summary>
    Device = 16,

    /// <summary>
    /// The configuration is missing or invalid.
    /// </summary>
    Configuration = 17,

    /// <summary>
    /// The requested operation is not supported.
    /// </summary>
    NotSupported = 18,

    /// <summary>
    /// A component of the device ecosystem (device software, drivers, libraries) is missing or failed.
    /// </summary>
    DeviceEcosystem = 19,

    /// <summary>
    /// Reading or writing user files failed.
    /// </summary>
    UserIo = 20,

    /// <summary>
    /// The measurement could not be performed or evaluated.
    /// </summary>
    Measurement = 21,

    /// <summary>
    /// The device could not carry out the operation in its current operational state.
    /// </summary>
    Operational = 22,

    /// <summary>
    /// An internal technical issue prevented the operation.
    /// </summary>
    TechnicalIssue = 23,
}
