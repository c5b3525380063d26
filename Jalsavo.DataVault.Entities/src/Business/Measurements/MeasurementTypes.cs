namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Different types of measurement.
/// </summary>
public enum MeasurementTypes
{
    /// <summary>
    /// A single serializable object.
    /// </summary>
    Single,
    
    /// <summary>
    /// A composite measurement.
    /// </summary>
    Composite,
    
    /// <summary>
    /// A continuous measurement.
    /// </summary>
    Continuous,

    /// <summary>
    /// Data for a 2D graph of devations from target.
    /// </summary>
    Graph,
    
    /// <summary>
    /// A binary file.
    /// </summary>
    File,

    /// <summary>
    /// Link to file from original device.
    /// </summary>
    FileReference,

    /// <summary>
    /// Array object type.
    /// </summary>
    Array,

    /// <summary>
    /// A number.
    /// </summary>
    Number,

    /// <summary>
    /// A number or numbers with a unit.
    /// </summary>
    NumberWithUnit,

    /// <summary>
    /// A numeric value.
    /// </summary>
    Numeric,

    /// <summary>
    /// A container of sub ordinate components.
    /// </summary>
    Container,

    /// <summary>
    /// A collection of values.
    /// </summary>
    Collection,

    /// <summary>
    /// The measurement type is not known.
    /// </summary>
    Unknown
}
