using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Errors;

namespace Jalsavo.Sdk.Devices.Business.Entities
{
    /// <summary>
    /// A device that was only discovered. Every operation throws DeviceConnectException with
    /// category NotAllowed; DeviceRemoved is the only member that does not throw.
    /// </summary>
    public class AvailableDevice : Device
    {
        /// <summary>
        /// Required, so every instance is created with its discovery time set.
        /// </summary>
        public required DateTimeOffset Discovered { get; set; }

        /// <summary>
        /// Connect alone uses E9, while all other operations use E11, so a refused connect can be
        /// told apart. The method is not async, so the exception is thrown from the call itself,
        /// not through a faulted Task.
        /// </summary>
        public override Task<bool> Connect(IEnumerable<DeviceOperationParameter> parameters)
        {
            // Connecting an available device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E9ConnectingToAvailableDeviceForbidden, "Unable to connect to an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override Task<bool> Disconnect()
        {
            // Disconnecting an available device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to disconnect from an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        /// <summary>
        /// Left empty, so removing a device that was only discovered does not throw.
        /// </summary>
        public override void DeviceRemoved()
        {
        }

        public override Task ExecuteCommand(string commandKey, IEnumerable<DeviceOperationParameter> parameters = null)
        {
            // Executing a command using an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to execute a command with an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override Task ExecuteCalibration(string calibrationKey, IEnumerable<DeviceOperationParameter> parameters = null)
        {
            // Executing a calibration using an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to execute a calibration with an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        /// <summary>
        /// The default arguments used depend on the static type at the call site; these defaults
        /// match those declared on Device.
        /// </summary>
        public override Task<(byte[], string)> GetImage(string sourceKey, double? exposureTimeMilliseconds, double? quality = 1)
        {
            // Obtaining an image using an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to get images from an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override void StartImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = 1.0, string mimeType = null, double? quality = null)
        {
            // Obtaining an image stream using an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to start image stream on an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override void StopImageStream(string sourceKey)
        {
            // Stopping an image stream on an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to stop image stream on an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override void ConfigureImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = null, string mimeType = null, double? quality = null)
        {
            // Configuring an image stream on an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to configure image stream on an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override Task<(byte[], string)> GetImageStreamSnapshot(string sourceKey)
        {
            // Obtaining an image snapshot using an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to get image snapshot on an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        /// <summary>
        /// As an async iterator, this throws on the first MoveNextAsync, not when StreamImages is
        /// called.
        /// </summary>
        public override async IAsyncEnumerable<(byte[], string, DateTimeOffset)> StreamImages(string sourceKey, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Streaming images using an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to stream images on an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
            // Unreachable, but a yield statement is what makes this an iterator; without it an
            // async method returning IAsyncEnumerable would not compile.
            yield break;
        }

        public override Task<MeasurementComponent> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceOperationParameter> parameters = null)
        {
            // Executing a measurement using an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to execute a measurement with an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands()
        {
            // Getting commands from an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to enumerate available commands from an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers()
        {
            // Getting measurement triggers from an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to enumerate available measurement trigger  from an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }

        public override Task<IEnumerable<DeviceCalibrationDefinition>> GetCalibrations()
        {
            // Getting calibrations from an unavailable device is not allowed.
            throw new DeviceConnectException(DeviceSdkErrorCodes.E11OperationNotAllowedForAvailableDevice, "Unable to enumerate available calibrations from an instance of AvailableDevice.", ExceptionCategory.NotAllowed);
        }
    }
}
