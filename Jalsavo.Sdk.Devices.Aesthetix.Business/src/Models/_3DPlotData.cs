namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// A height map for a 3D surface plot: Rows × Columns heights, row by row.
/// </summary>
/// <param name="heightData">The heights, row by row.</param>
public class _3DPlotData(float[] heightData)
{
    /// <summary>The heights, row by row.</summary>
    public float[] HeightData { get; } = heightData;

    /// <summary>The number of rows.</summary>
    public int Rows { get; set; }

    /// <summary>The number of columns.</summary>
    public int Columns { get; set; }

    /// <summary>The highest height.</summary>
    public float MaxValue { get; set; }

    /// <summary>The lowest height.</summary>
    public float MinValue { get; set; }

    /// <summary>The horizontal size of one pixel in mm.</summary>
    public double PixelSizeX { get; set; }

    /// <summary>The vertical size of one pixel in mm.</summary>
    public double PixelSizeY { get; set; }
}
