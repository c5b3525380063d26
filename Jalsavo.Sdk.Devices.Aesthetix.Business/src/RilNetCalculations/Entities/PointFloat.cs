namespace Jalsavo.RilNetCalculations.Entities;

/// <summary>
/// A point with floating point coordinates.
/// </summary>
public struct PointFloat(float x, float y)
{
    /// <summary>The X coordinate.</summary>
    public float X { get; set; } = x;

    /// <summary>The Y coordinate.</summary>
    public float Y { get; set; } = y;
}
