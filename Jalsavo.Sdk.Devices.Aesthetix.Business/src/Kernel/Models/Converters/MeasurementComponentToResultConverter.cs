using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Aesthetix.Models;

namespace Jalsavo.Sdk.Devices.Aesthetix.Kernel.Models.Converters;

/// <summary>
/// Converts the kernel's measurement result to a DataVault measurement component.
/// </summary>
/// <remarks>
/// The root is named "Aesthetix Result", of Type Composite, with Source = MeasurementSource whose DeviceIdentifier
/// is the instrument's serial number (the Aesthetix mock's RAE file is shaped the same way). Its Components, in
/// this order:
/// - one component per metric the kernel sent, named by its key (e.g. "gloss"): a number as Single with
///   SingleMeasurementData double, a text or flag as Single with its string or bool, a list as Array with double[]
///   (all numbers) or object[], a nested object as Composite with its members as child components in the same way;
/// - "measurement_area" (Array, PointInt[] of two corners) and "spot_center" (Single, PointInt), when sent;
/// - one component per image received, named by the kernel's image name (e.g. "Hdr_Image", "sparkle_reduced_0"):
///   Type File, FileBinaryData with the PNG bytes, MimeType "image/png", FileIdentifier = the image name.
/// </remarks>
public static class MeasurementComponentToResultConverter
{
    /// <summary>
    /// Builds the measurement from the result's metrics, points and images. A null result gives an empty root.
    /// </summary>
    public static MeasurementComponent ConvertToMeasurementComponent(CompositeResult? result)
    {
        var measurementComponent = new MeasurementComponent
        {
            Name = "Aesthetix Result",
            Type = MeasurementTypes.Composite,
            Source = new MeasurementSource { DeviceIdentifier = result?.InstrumentSn },
            Components = new List<MeasurementComponent>()
        };

        if (result == null)
        {
            return measurementComponent;
        }

        AddMetrics(measurementComponent, result.Metrics);

        if (result.MeasurementArea != null)
        {
            measurementComponent.Components.Add(CreateValue("measurement_area", MeasurementTypes.Array,
                result.MeasurementArea));
        }

        if (result.SpotCenter != null)
        {
            measurementComponent.Components.Add(CreateValue("spot_center", MeasurementTypes.Single,
                result.SpotCenter.Value));
        }

        var images = new List<(string Name, BitmapSource? Image)>
        {
            ("Hdr_Image", result.HdrImageOriginal),
            ("scratch_image", result.ScratchImage),
            ("scratch_overlay", result.ScratchOverlay),
            ("scratch_horizontal", result.ScratchHorizontalOverlay),
            ("scratch_vertical", result.ScratchVerticalOverlay),
            ("Sur_Image", result.SurfaceImage),
            ("sparkle_albedo", result.SparkleAlbedoImage)
        };
        images.AddRange(result.LedSparkleImages.Select((image, i) => ($"sparkle_reduced_{i}", image)));
        images.AddRange(result.LedSparkleOverlays.Select((image, i) => ($"sparkle_overlay_{i}", image)));
        images.AddRange(
        [
            ("Shape_Image", result.ShapeImageOriginal),
            ("Cell_Overlay", result.CellOverlay),
            ("Waviness_Image", result.WavinessImage),
            ("Spot_Image", result.SpotImage),
            ("Cross_Cut_Image", result.CrossCutImage),
            ("CC_Full_Overlay", result.CrossCutFullOverlay),
            ("CC_Found_Overlay", result.CrossCutFoundOverlay)
        ]);

        foreach (var (name, image) in images.Where(i => i.Image != null))
        {
            measurementComponent.Components.Add(new MeasurementComponent
            {
                Name = name,
                Type = MeasurementTypes.File,
                Data = new FileBinaryData
                {
                    BinaryData = EncodePng(image!),
                    MimeType = "image/png",
                    FileIdentifier = name
                }
            });
        }

        return measurementComponent;
    }

    /// <summary>
    /// Adds one child per value; null values are left out.
    /// </summary>
    private static void AddMetrics(MeasurementComponent parent, IEnumerable<KeyValuePair<string, JToken>> metrics)
    {
        foreach (var (key, token) in metrics)
        {
            switch (token)
            {
                case JObject jObject:
                    var composite = new MeasurementComponent
                    {
                        Name = key,
                        Type = MeasurementTypes.Composite,
                        Components = new List<MeasurementComponent>()
                    };
                    AddMetrics(composite, jObject);
                    parent.Components.Add(composite);
                    break;
                case JArray jArray:
                    parent.Components.Add(CreateValue(key, MeasurementTypes.Array,
                        jArray.All(IsNumber)
                            ? jArray.Select(t => t.Value<double>()).ToArray()
                            : jArray.Select(ToValue).ToArray()));
                    break;
                case JValue { Type: not JTokenType.Null and not JTokenType.Undefined }:
                    parent.Components.Add(CreateValue(key, MeasurementTypes.Single, ToValue(token)!));
                    break;
            }
        }
    }

    private static MeasurementComponent CreateValue(string name, MeasurementTypes type, object value) =>
        new()
        {
            Name = name,
            Type = type,
            Data = new SingleMeasurementData
            {
                Value = value
            }
        };

    private static bool IsNumber(JToken token) => token.Type is JTokenType.Integer or JTokenType.Float;

    /// <summary>
    /// Numbers become doubles, other plain values stay as they are, and nested lists and objects keep their JSON
    /// text.
    /// </summary>
    private static object? ToValue(JToken token) => token switch
    {
        _ when IsNumber(token) => token.Value<double>(),
        JValue value => value.Value,
        _ => token.ToString(Newtonsoft.Json.Formatting.None)
    };

    private static byte[] EncodePng(BitmapSource image)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }
}
