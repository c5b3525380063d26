/*
 * Record of device settings read from JSON. JsonProperty maps its snake_case keys to the C#
 * properties. A key that is absent leaves its property at the default: false, null or 0.
 */
using Newtonsoft.Json;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.DTOs
{
    public record AesthetixDeviceSettings
    {
        [JsonProperty("hardware_connected")]
        public bool IsHardwareConnected { get; set; }

        [JsonProperty("hardware_id")]
        public string? HardwareIdentifier { get; set; }

        [JsonProperty("serial_number")]
        public string? SerialNumber { get; set; }

        [JsonProperty("license")]
        public bool LicenseAvailable { get; set; }

        [JsonProperty("sw_version")]
        public string? SoftwareVersion { get; set; }

        [JsonProperty("fw_version")]
        public string? FirmwareVersion { get; set; }

        /// <summary>
        /// This property has no JsonProperty, so it is matched by its own name.
        /// </summary>
        public string[]? SerialNumbers { get; set; }

        [JsonProperty("gloss_cal_target")]
        public double GlossCalTarget { get; set; }

        [JsonProperty("height_cal_target")]
        public double HeightCalTarget { get; set; }

        [JsonProperty("radiance_factor")]
        public double RadianceFactor { get; set; }

        [JsonProperty("visual_contrast_cal_target")]
        public double VisualContrastCalTarget { get; set; }

        [JsonProperty("visual_gloss_cal_target")]
        public double VisualGlossCalTarget { get; set; }
    }
}
