using Newtonsoft.Json;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// The metrics the kernel computes in the next measurement, one flag each, sent as BSON in a SETTINGS_REQUEST /
/// PARAMETERS packet. Names are snake case, like the kernel's other settings (see AesthetixDeviceSettings).
/// </summary>
public class AesthetixMetricIdsJson
{
    /// <summary>Whether specular gloss is measured.</summary>
    [JsonProperty("gloss")]
    public bool Gloss { get; set; }

    /// <summary>Whether grit is measured.</summary>
    [JsonProperty("grit")]
    public bool Grit { get; set; }

    /// <summary>Whether visual gloss is measured.</summary>
    [JsonProperty("visual_gloss")]
    public bool VisualGloss { get; set; }

    /// <summary>Whether sharpness is measured.</summary>
    [JsonProperty("sharpness")]
    public bool Sharpness { get; set; }

    /// <summary>Whether haze is measured.</summary>
    [JsonProperty("haze")]
    public bool Haze { get; set; }

    /// <summary>Whether contrast haze is measured.</summary>
    [JsonProperty("contrast")]
    public bool Contrast { get; set; }

    /// <summary>Whether visual contrast is measured.</summary>
    [JsonProperty("visual_contrast")]
    public bool VisualContrast { get; set; }

    /// <summary>Whether visual haze is measured.</summary>
    [JsonProperty("visual_haze")]
    public bool VisualHaze { get; set; }

    /// <summary>Whether the surface image is made.</summary>
    [JsonProperty("surface_image")]
    public bool SurfaceImage { get; set; }

    /// <summary>Whether sparkle is measured.</summary>
    [JsonProperty("sparkle")]
    public bool Sparkle { get; set; }

    /// <summary>Whether the cell structure is measured.</summary>
    [JsonProperty("cell")]
    public bool Cell { get; set; }

    /// <summary>Whether roughness is measured.</summary>
    [JsonProperty("roughness")]
    public bool Roughness { get; set; }

    /// <summary>Whether cross-cut adhesion is measured.</summary>
    [JsonProperty("cross_cut")]
    public bool CrossCut { get; set; }

    /// <summary>Whether waviness is measured.</summary>
    [JsonProperty("waviness")]
    public bool Waviness { get; set; }

    /// <summary>Whether PCI waviness is measured.</summary>
    [JsonProperty("pci_waviness")]
    public bool PciWaviness { get; set; }

    /// <summary>Whether tension is measured.</summary>
    [JsonProperty("tension")]
    public bool Tension { get; set; }

    /// <summary>Whether spots are measured.</summary>
    [JsonProperty("spot")]
    public bool Spot { get; set; }

    /// <summary>Whether linear scratches are measured.</summary>
    [JsonProperty("scratch_linear")]
    public bool ScratchLinear { get; set; }

    /// <summary>Whether radial scratches are measured.</summary>
    [JsonProperty("scratch_radial")]
    public bool ScratchRadial { get; set; }
}
