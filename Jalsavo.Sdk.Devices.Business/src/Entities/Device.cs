using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.Sdk.Devices.Business.Entities
{
    /// <summary>
    /// Base for every instrument. AvailableDevice refuses all operations, while ConnectedDevice
    /// subclasses also record when they connected.
    /// </summary>
    public abstract class Device
    {
        /// <summary>
        /// A new id is generated for each instance; the internal setter means only this assembly
        /// can reassign it.
        /// </summary>
        public string Identifier { get; internal set; } = IdHelpers.GetUniqueId();
        public required string DeviceClass { get; set; }
        public required string SerialNumber { get; set; }
        /// <summary>
        /// SerialNumber and SerialNumbers are both required at construction; nothing here keeps
        /// them consistent with each other.
        /// </summary>
        public required IEnumerable<String> SerialNumbers { get; set; }
        public string HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// Has no setter and starts empty, so entries are added to this list rather than the list
        /// being replaced.
        /// </summary>
        public List<string> ComponentVersions { get; } = new List<string> { };

        /// <summary>
        /// The device is passed as both sender and event argument.
        /// </summary>
        public event EventHandler<Device> DeviceDisconnected;

        /// <summary>
        /// The null-conditional invoke makes this a no-op when there are no subscribers.
        /// </summary>
        protected void NotifyDeviceDisconnected()
        {
            DeviceDisconnected?.Invoke(this, this);
        }

        /// <summary>
        /// Connects the device for general communication and optional validation.
        /// </summary>
        /// <param name="parameters">Set of parameters to validate for initial established connection. Excess parameters are ignored and validation is performed only on parameters that are present.</param>
        /// <returns>A task containing a result determining connection success as true or fail as false.</returns>
        /// <remarks>This will update <see cref="ConnectedDevice.ConnectTime"/> when true is returned.</remarks>
        public abstract Task<bool> Connect(IEnumerable<DeviceOperationParameter> parameters);

        /// <summary>
        /// Disconnects the device from general communication.
        /// </summary>
        /// <returns>A task containing a result determining disconnect success as true or fail as false.</returns>
        public abstract Task<bool> Disconnect();

        /// <summary>
        /// Unlike Disconnect, this is synchronous and reports no result.
        /// </summary>
        public abstract void DeviceRemoved();

        /// <summary>
        /// Executes a measurement from a device instance.
        /// </summary>
        /// <param name="measurementKey">The unique identifier key for the measurement to be executed.</param>
        /// <param name="parameters">The parameters that get passed to the measurement operation.</param>
        /// <returns>The measurement result component output from the device instance.</returns>
        public abstract Task<MeasurementComponent> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceOperationParameter> parameters = null);

        /// <summary>
        /// Executes a command on a device.
        /// </summary>
        /// <param name="commandKey">The unique identifier key for the command to be executed.</param>
        /// <param name="parameters">The parameters that get passed to the command operation.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        public abstract Task ExecuteCommand(string commandKey, IEnumerable<DeviceOperationParameter> parameters = null);

        /// <summary>
        /// Executes a calibration operation on a device.
        /// </summary>
        /// <param name="calibrationKey">The unique identifier key for the calibration to be executed.</param>
        /// <param name="parameters">The parameters that get passed to the calibration operation.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        public abstract Task ExecuteCalibration(string calibrationKey, IEnumerable<DeviceOperationParameter> parameters = null);

        /// <summary>
        /// Gets a single image from the device.
        /// </summary>
        /// <param name="sourceKey">The key that defines the source of the image.</param>
        /// <param name="exposureTimeMilliseconds">The exposure time to use while capturing the image.</param>
        /// <param name="quality">The image quality to use. Value of 0 being the lowest quality (highest compression), and 1 being the highest quality (no compression).</param>
        /// <returns>The image bytes and mime-type string.</returns>
        public abstract Task<(Byte[], String)> GetImage(String sourceKey, Double? exposureTimeMilliseconds, Double? quality = 1.0d);

        /// <summary>
        /// Start internal device image streaming from a given channel.
        /// </summary>
        /// <param name="sourceKey">The key that defines the source of the image.</param>
        /// <param name="exposureTimeMilliseconds">The exposure time to use while capturing the image.</param>
        /// <param name="scaleFactor">The image scale factor. Value of 1 being no scale.</param>
        /// <param name="mimeType">The image mime type. Null value will result in PNG format.</param>
        /// <param name="quality">The image quality to use. Value of 0 being the lowest quality (highest compression), and 1 being the highest quality (no compression). Null to maintain the current quality configuration.</param>
        public abstract void StartImageStream(String sourceKey, Double? exposureTimeMilliseconds, Double? scaleFactor = 1.0d, String mimeType = null, Double? quality = null);

        /// <summary>
        /// Stops the device image streaming.
        /// </summary>
        /// <param name="sourceKey">The optional key that defines the source of the image.</param>
        public abstract void StopImageStream(String sourceKey);

        /// <summary>
        /// Updates the current image stream properties.
        /// </summary>
        /// <param name="sourceKey">The optional key that defines the source of the image.</param>
        /// <param name="exposureTimeMilliseconds">The exposure time to use while capturing the image.</param>
        /// <param name="scaleFactor">The image scale factor. Value of 1 being no scale. Null to maintain the current scale configuration.</param>
        /// <param name="mimeType">The image mime type. Null value will maintain the current configuration.</param>
        /// <param name="quality">The image quality to use. Value of 0 being the lowest quality (highest compression), and 1 being the highest quality (no compression). Null to maintain the current quality configuration.</param>
        public abstract void ConfigureImageStream(String sourceKey, Double? exposureTimeMilliseconds, Double? scaleFactor = null, String mimeType = null, Double? quality = null);

        /// <summary>
        /// Gets a single image from the current stream.
        /// </summary>
        /// <param name="sourceKey">The key that defines the source of the image.</param>
        /// <returns>The image bytes and mime-type string.</returns>
        public abstract Task<(Byte[], String)> GetImageStreamSnapshot(string sourceKey);

        /// <summary>
        /// Indefinitely streams images from the device.
        /// </summary>
        /// <returns>An image containing its bytes, mime type, and time in which the image was captured.</returns>
        public abstract IAsyncEnumerable<(Byte[], String, DateTimeOffset)> StreamImages(string sourceKey, CancellationToken cancellationToken);

        public abstract Task<IEnumerable<DeviceCommandDefinition>> GetCommands();
        /// <summary>
        /// Triggers use the same DeviceCommandDefinition shape as commands.
        /// </summary>
        public abstract Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers();
        /// <summary>
        /// A returned definition may carry RecommendedInterval and OverdueInterval.
        /// </summary>
        public abstract Task<IEnumerable<DeviceCalibrationDefinition>> GetCalibrations();
    }
}
