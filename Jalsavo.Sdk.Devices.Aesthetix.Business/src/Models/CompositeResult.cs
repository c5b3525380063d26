using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jalsavo.RilNetCalculations.Entities;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Converters;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// One measurement of the kernel. The values come as BSON with the MEASUREMENT_RESPONSE / FINISHED packet and are
/// populated into this object; the images come on the image socket and are set one by one, so the bitmap members
/// are not serialized. Names are snake case, like the kernel's other data.
/// </summary>
public class CompositeResult
{
    /// <summary>The number of sparkle LEDs, each with its own image and overlay.</summary>
    private const int _ledCount = 7;

    /// <summary>The serial number of the measuring instrument.</summary>
    [JsonProperty("instrument_sn")]
    public string? InstrumentSn { get; set; }

    /// <summary>The names of the images the kernel sends for this measurement, such as "Hdr_Image".</summary>
    [JsonProperty("image_names")]
    public List<string>? ImageNames { get; set; }

    /// <summary>The errors of the measurement by name, each with its fields, such as "error_code".</summary>
    [JsonProperty("measurement_errors")]
    public Dictionary<string, Dictionary<string, object>?>? MeasurementErrors { get; set; }

    /// <summary>The two corners of the measured area, read from {dx, dy, ux, uy}.</summary>
    [JsonProperty("measurement_area")]
    [JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    public PointInt[]? MeasurementArea { get; set; }

    /// <summary>The centre of the measured spot, read from {x, y}.</summary>
    [JsonProperty("spot_center")]
    [JsonConverter(typeof(ConstructPointFromDictionaryConverter))]
    public PointInt? SpotCenter { get; set; }

    /// <summary>
    /// The metric values of the measurement by name, such as "gloss": every value the kernel sends that has no member
    /// of its own.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JToken> Metrics { get; set; } = new();

    /// <summary>The specular gloss value, taken from the metrics; null when it was not measured.</summary>
    [JsonIgnore]
    public double? GlossValue =>
        Metrics.TryGetValue("gloss", out var gloss) && gloss.Type is JTokenType.Float or JTokenType.Integer
            ? gloss.Value<double>()
            : null;

    /// <summary>The HDR image.</summary>
    [JsonIgnore]
    public BitmapSource? HdrImageOriginal { get; set; }

    /// <summary>The scratch image.</summary>
    [JsonIgnore]
    public BitmapSource? ScratchImage { get; set; }

    /// <summary>The overlay of the found scratches.</summary>
    [JsonIgnore]
    public BitmapSource? ScratchOverlay { get; set; }

    /// <summary>The overlay of the found horizontal scratches.</summary>
    [JsonIgnore]
    public BitmapSource? ScratchHorizontalOverlay { get; set; }

    /// <summary>The overlay of the found vertical scratches.</summary>
    [JsonIgnore]
    public BitmapSource? ScratchVerticalOverlay { get; set; }

    /// <summary>The surface image.</summary>
    [JsonIgnore]
    public BitmapSource? SurfaceImage { get; set; }

    /// <summary>The sparkle albedo image.</summary>
    [JsonIgnore]
    public BitmapSource? SparkleAlbedoImage { get; set; }

    /// <summary>The sparkle image of each LED; holds one slot per LED from the start.</summary>
    [JsonIgnore]
    public List<BitmapSource?> LedSparkleImages { get; set; } = [.. new BitmapSource?[_ledCount]];

    /// <summary>The sparkle overlay of each LED; holds one slot per LED from the start.</summary>
    [JsonIgnore]
    public List<BitmapSource?> LedSparkleOverlays { get; set; } = [.. new BitmapSource?[_ledCount]];

    /// <summary>The shape (height) image.</summary>
    [JsonIgnore]
    public BitmapSource? ShapeImageOriginal { get; set; }

    /// <summary>The cell overlay.</summary>
    [JsonIgnore]
    public BitmapSource? CellOverlay { get; set; }

    /// <summary>The waviness image.</summary>
    [JsonIgnore]
    public BitmapSource? WavinessImage { get; set; }

    /// <summary>The spot image.</summary>
    [JsonIgnore]
    public BitmapSource? SpotImage { get; set; }

    /// <summary>The cross-cut image.</summary>
    [JsonIgnore]
    public BitmapSource? CrossCutImage { get; set; }

    /// <summary>The cross-cut overlay of the full grid.</summary>
    [JsonIgnore]
    public BitmapSource? CrossCutFullOverlay { get; set; }

    /// <summary>The cross-cut overlay of the found detachments.</summary>
    [JsonIgnore]
    public BitmapSource? CrossCutFoundOverlay { get; set; }

    /// <summary>The 3D plot of the shape image.</summary>
    [JsonIgnore]
    public _3DPlotData? Texture3DPlotData { get; set; }

    /// <summary>The 3D plot of the HDR image, scaled to the gloss value.</summary>
    [JsonIgnore]
    public _3DPlotData? Gloss3DPlotData { get; set; }
}
