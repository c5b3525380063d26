namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// The metric groups an Aesthetix device can measure. Clients name them as metric group keys, by name (case is
/// ignored) or by number; the kernel is configured with one flag per id before a measurement.
/// </summary>
public enum MetricIds
{
    /// <summary>Specular gloss.</summary>
    Gloss,

    /// <summary>Grit.</summary>
    Grit,

    /// <summary>Visual gloss.</summary>
    VisualGloss,

    /// <summary>Sharpness (distinctness of image).</summary>
    Sharpness,

    /// <summary>Haze.</summary>
    Haze,

    /// <summary>Contrast haze; sent to the kernel as its Contrast flag.</summary>
    ContrastHaze,

    /// <summary>Visual contrast.</summary>
    VisualContrast,

    /// <summary>Visual haze.</summary>
    VisualHaze,

    /// <summary>Surface image; sent to the kernel as its SurfaceImage flag.</summary>
    Surface,

    /// <summary>Sparkle.</summary>
    Sparkle,

    /// <summary>Cell structure.</summary>
    Cell,

    /// <summary>Roughness.</summary>
    Roughness,

    /// <summary>Cross-cut adhesion.</summary>
    CrossCut,

    /// <summary>Waviness.</summary>
    Waviness,

    /// <summary>PCI waviness.</summary>
    PciWaviness,

    /// <summary>Tension.</summary>
    Tension,

    /// <summary>Spot.</summary>
    Spot,

    /// <summary>Linear scratch.</summary>
    ScratchLinear,

    /// <summary>Radial scratch.</summary>
    ScratchRadial,
}
