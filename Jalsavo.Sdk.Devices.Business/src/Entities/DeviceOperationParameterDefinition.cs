namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// Defines a parameter (input or output) for device operations and calibrations.
/// </summary>
public record DeviceOperationParameterDefinition
{
    /// <summary>
    /// Unique identifier for this parameter (e.g., "exposure_ms", "wavelengths_nm")
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// The data type of this parameter.
    /// </summary>
    public required DeviceOperationParameterTypes Type { get; init; }

    /// <summary>
    /// Optional description of what this parameter represents
    /// </summary>
    public string? Description { get; init; }
}

/// <summary>
/// Data types supported by device operation parameters.
/// </summary>
public enum DeviceOperationParameterTypes
{
    /// <summary>
    /// String value.
    /// </summary>
    String,
    /// <summary>
    /// Integer value.
    /// </summary>
    Integer,
    /// <summary>
    /// Boolean value.
    /// </summary>
    Boolean,
    /// <summary>
    /// Double (floating point) value.
    /// </summary>
    Double,
    /// <summary>
    /// Array of double values.
    /// </summary>
    DoubleArray,
    /// <summary>
    /// Array of enum string values.
    /// </summary>
    EnumArray,
    /// <summary>
    /// Float (floating point) value.
    /// </summary>
    Float,
    /// <summary>
    /// List of float values.
    /// </summary>
    FloatList,
    /// <summary>
    /// List of string values.
    /// </summary>
    StringList,
}
