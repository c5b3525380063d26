using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Factories;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// Palettes for the kernel's 8-bit overlay masks: the marked pixels (value 255) get the overlay colour, every other
/// value stays transparent, so an overlay can be laid over its image.
/// </summary>
public static class CustomBitmapPalettes
{
    private const int _colorTotal = 256;

    private static readonly int[] _markedIndices = [255];

    /// <summary>The scratch overlay: red.</summary>
    public static BitmapPalette ScratchOverlayPalette { get; } = Create(Colors.Red);

    /// <summary>The horizontal scratch overlay: blue.</summary>
    public static BitmapPalette ScratchHorizontalOverlayPalette { get; } = Create(Colors.Blue);

    /// <summary>The vertical scratch overlay: lime.</summary>
    public static BitmapPalette ScratchVerticalOverlayPalette { get; } = Create(Colors.Lime);

    /// <summary>The sparkle overlays: yellow.</summary>
    public static BitmapPalette SparkleOverlayPalette { get; } = Create(Colors.Yellow);

    /// <summary>The shape-from-shade (cell) overlay: cyan.</summary>
    public static BitmapPalette ShapeFromShadePalette { get; } = Create(Colors.Cyan);

    /// <summary>The cross-cut overlay of the full grid: orange.</summary>
    public static BitmapPalette CrossCutFullOverlayPalette { get; } = Create(Colors.Orange);

    /// <summary>The cross-cut overlay of the found detachments: red.</summary>
    public static BitmapPalette CrossCutFoundOverlayPalette { get; } = Create(Colors.Red);

    private static BitmapPalette Create(Color color) =>
        ColorPaletteFactory.CreateBitmapPalette([color], _markedIndices, _colorTotal);
}
