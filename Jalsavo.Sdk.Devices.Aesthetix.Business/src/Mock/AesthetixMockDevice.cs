/*
 * Stands in for an Aesthetix device without hardware. Connection, commands, calibrations and
 * stream control only write to the console, and commands and calibrations pause for two seconds.
 * Images are generated as PNGs of random colored tiles labelled with the source key, and snapshots
 * and the frame stream reuse that generator. Measurements are loaded from a recorded .rae file in
 * the service's devices data directory, after the requested metric group keys are checked.
 * Command, trigger and calibration definitions come from a freshly built AesthetixDevice that
 * shares this instance's lifecycle and identity.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Helpers;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using SkiaSharp;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Mock
{
    /// <summary>
    /// The primary constructor captures lifecycle, which supplies the data directory for
    /// measurements and the constructor argument for the delegated AesthetixDevice instances.
    /// </summary>
    public class AesthetixMockDevice(ILifecycle lifecycle) : ConnectedDevice
    {
        #region implementation of DeviceBase
        public override Task<bool> Connect(IEnumerable<DeviceOperationParameter> parameters)
        {
            Console.WriteLine($"AesthetixMockDevice.Connect()");
            return Task.FromResult(true);
        }
        public override Task<bool> Disconnect()
        {
            Console.WriteLine($"AesthetixMockDevice.Disconnect()");
            return Task.FromResult(true);
        }

        public override void DeviceRemoved()
        {
        }
        #endregion

        #region implementation of ConnectedDevice

        /// <summary>
        /// Logs the command key with the parameter values joined by commas, using an empty list
        /// when parameters is null, then completes after a two-second delay.
        /// </summary>
        public override async Task ExecuteCommand(string commandKey, IEnumerable<DeviceOperationParameter>? parameters = null)
        {
            Console.WriteLine($"AesthetixMockDevice.Command {commandKey}, {string.Join(", ", parameters?.Select(parameter => parameter.Value)?? [])}");
            await Task.Delay(2000);
        }

        public override async Task ExecuteCalibration(string calibrationKey, IEnumerable<DeviceOperationParameter>? parameters = null)
        {
            Console.WriteLine($"AesthetixMockDevice.Calibration {calibrationKey}, {string.Join(", ", parameters?.Select(parameter => parameter.Value)?? [])}");
            await Task.Delay(2000);
        }

        /// <summary>
        /// Paints a 2592 by 1944 canvas in 216-pixel squares, 12 columns by 9 rows for 108 tiles,
        /// each with a new random opaque color, so repeated calls give different images. It then
        /// draws sourceKey centered in white at size 48 and returns the PNG bytes with the
        /// image/png type.
        /// </summary>
        public override Task<(byte[], string)> GetImage(string sourceKey, double? exposureTimeMilliseconds, double? quality = 1.0)
        {
                using var bitmap = new SKBitmap(2592, 1944, false);

                using (var canvas = new SKCanvas(bitmap))
                {
                    var rnd = new Random();
                    for (var x = 0; x < 2592; x += 216)
                        for (var y = 0; y < 1944; y += 216)
                        {
                            var color = new SKColor((byte)rnd.Next(256),
                                (byte)rnd.Next(256),
                                (byte)rnd.Next(256));
                            using var paint = new SKPaint { Color = color, Style = SKPaintStyle.Fill };
                            canvas.DrawRect(x, y, 216, 216, paint);
                        }

                    using var font = new SKFont(SKTypeface.FromFamilyName("Arial"), 48, 1.0f, 0.0f);
                    using var textPaint = new SKPaint
                    {
                        Color = SKColors.White,
                        IsAntialias = true
                    };

                    var textWidth = font.MeasureText(sourceKey, out var bounds);
                    // Centering uses the measured text bounds: with width 300 and bounds.Left 2,
                    // textX is (2592 - 300) / 2 - 2 = 1144. bounds.Top is negative above the
                    // baseline, so subtracting it moves the baseline down: with height 36 and Top
                    // -35, textY is (1944 - 36) / 2 + 35 = 989.
                    var textX = (2592 - textWidth) / 2 - bounds.Left;
                    var textY = (1944 - bounds.Height) / 2 - bounds.Top;

                    canvas.DrawText(sourceKey, textX, textY, font, textPaint);
                }

                // Convert drawn bitmap to byte[]
                using var image = SKImage.FromBitmap(bitmap);
                using var data = image.Encode(SKEncodedImageFormat.Png, 100);
                return Task.FromResult((data.ToArray(), "image/png"));
        }

        public override void StartImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = 1.0, string? mimeType = null, double? quality = null)
        {
            Console.WriteLine($"AesthetixMockDevice.StartImageStream({sourceKey}, {exposureTimeMilliseconds}, {scaleFactor}, {mimeType}, {quality})");
        }

        public override void StopImageStream(string sourceKey)
        {
            Console.WriteLine($"AesthetixMockDevice.StopImageStream({sourceKey})");
        }

        public override void ConfigureImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = null,
            string? mimeType = null, double? quality = null)
        {
            Console.WriteLine($"AesthetixMockDevice.ConfigureImageStream({sourceKey}, {exposureTimeMilliseconds}, {scaleFactor}, {mimeType}, {quality})");
        }

        /// <summary>
        /// Each snapshot is a newly generated image, so its tile colors differ from the previous
        /// one.
        /// </summary>
        public override Task<(byte[], string)> GetImageStreamSnapshot(string sourceKey)
        {
            return GetImage(sourceKey, null);
        }

        /// <summary>
        /// Yields one generated frame about every 100 ms plus generation time, each stamped with
        /// the UTC time taken after the image is produced. Cancellation is checked before each
        /// frame. If it is requested during the delay, Task.Delay throws
        /// OperationCanceledException, and the enumeration ends with that exception.
        /// </summary>
        public override async IAsyncEnumerable<(byte[], string, DateTimeOffset)> StreamImages(string sourceKey,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var interval = TimeSpan.FromMilliseconds(100);

            while (!cancellationToken.IsCancellationRequested)
            {
                var (imageBytes, mimeType) = await GetImageStreamSnapshot(sourceKey);
                var grabTime = DateTimeOffset.UtcNow;

                yield return (imageBytes, mimeType, grabTime);

                await Task.Delay(interval, cancellationToken);
            }
        }

        public override async Task<MeasurementComponent> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceOperationParameter>? parameters = null)
        {
            // Only the parameter keyed metricGroupKeys is read. Its value goes to
            // AesthetixHelpers.ParseMetricIdsArray, and a null or empty result is rejected below
            // as invalid request data with error E27.
            var metricGroupKeyParameter = parameters?.FirstOrDefault(p => p.Key == "metricGroupKeys")?.Value;
            var metricGroupKeys = AesthetixHelpers.ParseMetricIdsArray(metricGroupKeyParameter);

            var metricIds = metricGroupKeys != null ? new ObservableCollection<MetricIds>(metricGroupKeys) : [];

            if (metricGroupKeys == null || metricGroupKeys.Length == 0)
            {
                throw new DeviceMeasureException(AesthetixErrorCodes.E27NoMetricGroupKeySpecified,
                    $"No metric group key has been specified.", ExceptionCategory.InvalidRequestData);
            }

            RLog.Info("Taking a measurement with the following metric IDs: {keys}", string.Join(", ", metricIds.Select(m => m.ToString())));

            // The returned data does not depend on the keys: it is always the first measurement
            // component imported from aesthetix-mock.rae. A missing file raises E20 as a
            // DeviceScanException.
            var filePath = Path.Combine(lifecycle.ServiceSettings.DevicesDataDirectory, "aesthetix-mock.rae");

            if (!File.Exists(filePath))
                throw new DeviceScanException(AesthetixErrorCodes.E20UnableToFindMockFile, $"Mock file \"{filePath}\" not found", ExceptionCategory.InvalidRequestData);

            var raeImporter = new RaeFileImporter();
            var bytes = await File.ReadAllBytesAsync(filePath);

            // First throws InvalidOperationException if the importer returns no components.
            return (await raeImporter.ImportMeasurementsFromByteArray(bytes))
                .componentAndMetaList.First().Component;
        }

        /// <summary>
        /// Builds a throwaway AesthetixDevice with this mock's lifecycle, device class and serial
        /// number, with SerialNumbers holding just that serial, and returns its command
        /// definitions. GetMeasurementTriggers and GetCalibrations below do the same for their
        /// lists.
        /// </summary>
        public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands()
        {
            var instance = new AesthetixDevice(lifecycle)
            {
                DeviceClass = DeviceClass,
                SerialNumber = SerialNumber,
                SerialNumbers = [SerialNumber]
            };

            return instance.GetCommands();
        }

        public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers()
        {
            var instance = new AesthetixDevice(lifecycle)
            {
                DeviceClass = DeviceClass,
                SerialNumber = SerialNumber,
                SerialNumbers = [SerialNumber]
            };

            return instance.GetMeasurementTriggers();
        }

        public override Task<IEnumerable<DeviceCalibrationDefinition>> GetCalibrations()
        {
            var instance = new AesthetixDevice(lifecycle)
            {
                DeviceClass = DeviceClass,
                SerialNumber = SerialNumber,
                SerialNumbers = [SerialNumber]
            };

            return instance.GetCalibrations();
        }

        #endregion
    }
}
