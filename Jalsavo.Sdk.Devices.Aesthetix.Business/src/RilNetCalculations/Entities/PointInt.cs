namespace Jalsavo.RilNetCalculations.Entities;

/// <summary>
/// A point with integer coordinates, as the kernel's results give positions in pixels.
/// </summary>
public struct PointInt(int x, int y)
{
    /// <summary>The X coordinate.</summary>
    public int X { get; set; } = x;

    /// <summary>The Y coordinate.</summary>
    public int Y { get; set; } = y;
}
