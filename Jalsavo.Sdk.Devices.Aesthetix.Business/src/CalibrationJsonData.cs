namespace Jalsavo.Sdk.Devices.Aesthetix.Business
{
    /// <summary>
    /// Represents data in the format of the Calibration_data.json file
    /// </summary>
    public class CalibrationJsonData
    {
        /// <summary>
        /// Represents the 'gloss_cal_target' section of a calibration_data.json file
        /// </summary>
        [Newtonsoft.Json.JsonProperty("gloss_cal_target")]
        public double GlossCalibrationTarget;
        /// <summary>
        /// Represents the 'visual_contrast_cal_target' section of a calibration_data.json file
        /// </summary>
        [Newtonsoft.Json.JsonProperty("visual_contrast_cal_target")]
        public double VisualContrastCalibrationTarget;
        /// <summary>
        /// Represents the 'radiance_factor' section of a calibration_data.json file
        /// </summary>
        [Newtonsoft.Json.JsonProperty("radiance_factor")]
        public double RadianceFactor;
        /// <summary>
        /// Represents the 'height_cal_target' section of a calibration_data.json file
        /// </summary>
        [Newtonsoft.Json.JsonProperty("height_cal_target")]
        public double HeightCalibrationTarget;
    }
}
