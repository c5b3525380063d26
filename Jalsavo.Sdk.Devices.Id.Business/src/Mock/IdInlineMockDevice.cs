/*
 * Simulates an inline ID device through the ConnectedDevice contract without touching hardware.
 * Connection, commands, calibrations and stream control only log and report success, some after a
 * fixed delay. Every image comes from one generator that paints a 1280×1024 bitmap of random
 * colour tiles with the source key centred on it; snapshots and the stream both reuse it.
 * Measurements return a fixed tree of values. Command, trigger and calibration definitions come
 * from a short-lived IdInlineDevice built with the same lifecycle and identity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Helpers;
using Jalsavo.Sdk.Devices.Id.Business.IdInline;

namespace Jalsavo.Sdk.Devices.Id.Business.Mock
{
    public class IdInlineMockDevice : ConnectedDevice
    {
        /// <summary>
        /// Only read when building the IdInlineDevice instances that supply the definition lists.
        /// </summary>
        private ILifecycle _lifecycle;

        public IdInlineMockDevice(ILifecycle lifecycle)
        {
            _lifecycle = lifecycle;
        }

        public override Task<bool> Connect(IEnumerable<DeviceOperationParameter> parameters)
        {
            // Materialised once so the two key lookups below don't enumerate the caller's sequence
            // twice.
            var parameterList = parameters.ToList();

            // The key match ignores case, so "FlipX" and "FLIPX" both count. If the key repeats,
            // the first parameter wins; a missing key leaves the value null.
            var flipX = parameterList.FirstOrDefault(parameter => 
                parameter.Key.Equals("flipx", StringComparison.InvariantCultureIgnoreCase))?.Value;
            var flipY = parameterList.FirstOrDefault(parameter => 
                parameter.Key.Equals("flipy", StringComparison.InvariantCultureIgnoreCase))?.Value;

            // A value counts as set only if its string form is "true" in any casing, e.g. a bool
            // true or the string "True". Null, "1" or "yes" all give false.
            var flipXResult = flipX?.ToString()?.ToLowerInvariant() == "true";
            var flipYResult = flipY?.ToString()?.ToLowerInvariant() == "true";
            
            RLog.Info($"IdInlineMockDevice.Connect({parameterList.ToHumanReadableString()})\n\tFlipX: {(flipXResult? "yes": "no")}\n\tFlipY: {(flipYResult? "yes": "no")}");
            
            // Once parsing has run, connection reports success whatever the flip values are.
            return Task.FromResult(true);
        }

        public override Task<bool> Disconnect()
        {
            // Disconnecting has nothing to release and always reports success.
            Console.WriteLine("IdInlineMockDevice.Disconnect()");
            return Task.FromResult(true);
        }

        public override void DeviceRemoved()
        {
        }

        public override async Task ExecuteCommand(string commandKey, IEnumerable<DeviceOperationParameter> parameters = null)
        {
            // A null parameter list is logged as empty, and only parameter values, not keys, are
            // written.
            Console.WriteLine($"IdInlineMockDevice.Command {commandKey}, {string.Join(", ", (parameters??Array.Empty<DeviceOperationParameter>()).Select(parameter => parameter.Value))}");
            // Completes only after a fixed two-second wait, so callers awaiting it see a
            // non-instant operation.
            await Task.Delay(2000);
            return;
        }

        public override async Task ExecuteCalibration(string calibrationKey, IEnumerable<DeviceOperationParameter> parameters = null)
        {
            // Same logging and two-second wait as ExecuteCommand, keyed by the calibration name.
            Console.WriteLine($"IdInlineMockDevice.Calibration {calibrationKey}, {string.Join(", ", (parameters??Array.Empty<DeviceOperationParameter>()).Select(parameter => parameter.Value))}");
            await Task.Delay(2000);
            return;
        }

        public override Task<(byte[], string)> GetImage(string sourceKey, double? exposureTimeMilliseconds, double? quality = 1)
        {            
            // The size is hard-coded here and in the tile loop and centring below, so changing it
            // means updating all three.
            using var img = new Bitmap(1280, 1024);
            // A new Random per call gives each image its own colours, so consecutive snapshots
            // differ.
            var rnd = new Random();
            using var graphics = Graphics.FromImage(img);
            
            // fill with random colour
            for (var i = 0; i < 1280; i += 256)
                for (var j = 0; j < 1024; j += 256)
                {
                    // Steps of 256 give 5 columns (x = 0..1024) and 4 rows (y = 0..768), so 20
                    // tiles cover 1280×1024 exactly. Each tile gets its own random opaque RGB
                    // colour.
                    using var brush = new SolidBrush(Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256)));
                    graphics.FillRectangle(brush, i, j, 256, 256);
                }

            using var font = new Font("Arial", 48f);
            using var textBrush = new SolidBrush(Color.White);
            var textSize = graphics.MeasureString(sourceKey, font);
            // Centres the measured text. For example, a key measuring 400×80 starts at (440, 472).
            // Text wider than 1280 gets a negative x and is clipped on both sides.
            var origin = new PointF((1280f - textSize.Width) / 2f, (1024f - textSize.Height) / 2f);
            graphics.DrawString(sourceKey, font, textBrush, origin);

            using var ms = new MemoryStream();
            // Encoded as uncompressed BMP, and ToArray copies the bytes out before the stream is
            // disposed on return.
            img.Save(ms, ImageFormat.Bmp);
            // The MIME string returned with every generated image is "image/Bmp".
            return Task.FromResult((ms.ToArray(), "image/Bmp"));
        }

        public override void StartImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = 1, string mimeType = null,
            double? quality = null)
        {
            // The stream control methods keep no state, so StreamImages and snapshots work whether
            // or not a stream was started or configured.
            Console.WriteLine($"IdInlineMockDevice.StartImageStream({sourceKey}, {exposureTimeMilliseconds}, {scaleFactor}, {mimeType}, {quality})");
        }

        public override void StopImageStream(string sourceKey)
        {
            Console.WriteLine($"IdInlineMockDevice.StopImageStream({sourceKey})");
        }

        public override void ConfigureImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = null, string mimeType = null,
            double? quality = null)
        {
            Console.WriteLine($"IdInlineMockDevice.ConfigureImageStream({sourceKey}, {exposureTimeMilliseconds}, {scaleFactor}, {mimeType}, {quality})");
        }

        public override Task<(byte[], string)> GetImageStreamSnapshot(string sourceKey)
        {
            // Every snapshot is a freshly randomised image from GetImage, not a frame held from a
            // running stream.
            return GetImage(sourceKey, null);
        }
        
        public override async IAsyncEnumerable<(byte[], string, DateTimeOffset)> StreamImages(
            string sourceKey, 
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Cancellation is checked once per frame. If it is already requested when the loop
            // comes round, the sequence ends normally.
            while (!cancellationToken.IsCancellationRequested)
            {
                var (data, mimeType) = await GetImageStreamSnapshot(sourceKey);
                yield return (data, mimeType, DateTimeOffset.UtcNow);
                // A token cancelled during this wait makes Task.Delay throw
                // OperationCanceledException, which reaches the consumer instead of a clean end.
                // Frames arrive at most about ten per second, slower by however long generation
                // takes.
                await Task.Delay(100, cancellationToken);
            }
        }

        public override Task<MeasurementComponent> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceOperationParameter> parameters = null)
        {
            // Builds a new container on each call with eleven children: one image file reference,
            // then five metrics, each as a numeric average followed by a four-value collection.
            // Callers can change the result without affecting later calls.
            var measurement = new MeasurementComponent
            {
                Name = "Mock Measurement",
                Type = MeasurementTypes.Container,
                Components = new List<MeasurementComponent>
                {
                    new()
                    {
                        // The embedded image bytes are decoded from the base64 literal on every
                        // call; an invalid literal would throw FormatException here.
                        Name = "image.id",
                        Type = MeasurementTypes.FileReference,
                        Data = new FileBinaryData
                        {
                            BinaryData = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAALElEQVRYw+3OMQEAAAgDoGn/zjOGDyRg2jaPNs8EBAQEBAQEBAQEBAQEBAQOTYgEPEjp2O4AAAAASUVORK5CYII="),
                            MimeType = "image/png",
                            FileIdentifier = "image"
                        }
                    },
                    new()
                    {
                        Name = "haze.id:avg",
                        Type = MeasurementTypes.Numeric,
                        Data = new SingleMeasurementData
                        {
                            Value = 0.90
                        }
                    },
                    new()
                    {
                        Name = "roi.rect.id.haze",
                        Type = MeasurementTypes.Collection,
                        Data = new SingleMeasurementData
                        {
                            Value = new[]
                            {
                                0.90, 0.92, 0.96, 0.97
                            }
                        }
                    },
                    new()
                    {
                        Name = "sharpness.id:avg",
                        Type = MeasurementTypes.Numeric,
                        Data = new SingleMeasurementData
                        {
                            Value = 0.50
                        }
                    },
                    new()
                    {
                        Name = "roi.rect.id.sharpness",
                        Type = MeasurementTypes.Collection,
                        Data = new SingleMeasurementData
                        {
                            Value = new[]
                            {
                                0.90, 0.92, 0.96, 0.97
                            }
                        }
                    },
                    new()
                    {
                        Name = "clarity.id:avg",
                        Type = MeasurementTypes.Numeric,
                        Data = new SingleMeasurementData
                        {
                            Value = 0.20
                        }
                    },
                    new()
                    {
                        Name = "roi.rect.id.clarity",
                        Type = MeasurementTypes.Collection,
                        Data = new SingleMeasurementData
                        {
                            Value = new[]
                            {
                                0.90, 0.92, 0.96, 0.97
                            }
                        }
                    },
                    new()
                    {
                        Name = "waviness.id:avg",
                        Type = MeasurementTypes.Numeric,
                        Data = new SingleMeasurementData
                        {
                            Value = 42.00
                        }
                    },
                    new()
                    {
                        Name = "roi.rect.id.waviness",
                        Type = MeasurementTypes.Collection,
                        Data = new SingleMeasurementData
                        {
                            Value = new[]
                            {
                                0.90, 0.92, 0.96, 0.97
                            }
                        }
                    },
                    new()
                    {
                        Name = "transmission.id:avg",
                        Type = MeasurementTypes.Numeric,
                        Data = new SingleMeasurementData
                        {
                            Value = 0.40
                        }
                    },
                    new()
                    {
                        Name = "roi.rect.id.transmission",
                        Type = MeasurementTypes.Collection,
                        Data = new SingleMeasurementData
                        {
                            Value = new[]
                            {
                                0.90, 0.92, 0.96, 0.97
                            }
                        }
                    }
                }
            };

            return Task.FromResult(measurement);
        }

        public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands()
        {
            // Borrows the real device's definitions by creating a throwaway IdInlineDevice with
            // this mock's lifecycle, class and serial number, giving it a one-element serial list.
            // The mock reports whatever that device produces for the same identity.
            return new IdInlineDevice(_lifecycle)
            {
                DeviceClass = DeviceClass,
                SerialNumber = SerialNumber,
                SerialNumbers = new[] { SerialNumber }
            }.GetCommands();
        }

        public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers()
        {
            // Same throwaway-device delegation as GetCommands, for the measurement triggers.
            return new IdInlineDevice(_lifecycle)
            {
                DeviceClass = DeviceClass,
                SerialNumber = SerialNumber,
                SerialNumbers = new[] { SerialNumber }
            }.GetMeasurementTriggers();
        }

        public override Task<IEnumerable<DeviceCalibrationDefinition>> GetCalibrations()
        {
            // Same delegation again, so the calibration list matches what IdInlineDevice returns
            // for this identity.
            return new IdInlineDevice(_lifecycle)
            {
                DeviceClass = DeviceClass,
                SerialNumber = SerialNumber,
                SerialNumbers = new[] { SerialNumber }
            }.GetCalibrations();
        }
    }
}
