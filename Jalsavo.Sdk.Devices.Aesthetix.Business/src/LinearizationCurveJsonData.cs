namespace Jalsavo.Sdk.Devices.Aesthetix.Business
{
    /// <summary>
    /// Represents data in the format of the LinearizationCurve.json file
    /// </summary>
    public class LinearizationCurveJsonData
    {
        /// <summary>
        /// Represents the 'Set' section of a LinearizationCurve.json file
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Set")]
        public double[] GlossAssignedValues;
        /// <summary>
        /// Represents the 'Meas' section of a LinearizationCurve.json file
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Meas")]
        public double[] GlossMeasuredValues;
    }
}
