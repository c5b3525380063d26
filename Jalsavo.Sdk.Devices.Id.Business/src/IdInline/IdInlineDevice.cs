/*
 * Drives an inline camera through the static IdInlineCommunications, IdInlineConfiguration,
 * IdInlineProcessing and IdInlineMeasurements helpers, which hold all camera state. Connect must
 * run first. It discovers cameras if none are listed, opens the one whose serial matches, and
 * stores DeviceConfiguration, which measurement later requires. Image calls read the raw frame
 * from the open camera, crop it and return PNG bytes, and StreamImages repeats that snapshot path
 * until cancelled. The triggers advertised by GetMeasurementTriggers map onto the measure and tare
 * keys handled in ExecuteMeasurement.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Stemmer.Cvb.Driver;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace Jalsavo.Sdk.Devices.Id.Business.IdInline;

/// <summary>
/// The device is bound to a camera by the base class's SerialNumber, while the opened camera and
/// DeviceConfiguration sit in the static helpers, so instances share them.
/// </summary>
public class IdInlineDevice(ILifecycle lifecycle) : ConnectedDevice
{
    /// <summary>
    /// Kept for Connect, which reads the devices data directory from its service settings to load
    /// the configuration.
    /// </summary>
    private readonly ILifecycle lifecycle = lifecycle;

    public override async Task<bool> Connect(IEnumerable<DeviceOperationParameter> parameters)
    {
        // Discovery runs only when the shared list is empty, so a list filled by an earlier
        // connect is reused as it is and the match below searches that list.
        if (IdInlineCommunications.DeviceList.Count == 0)
        {
            await IdInlineCommunications.DiscoverCameras();
        }

        var targetSerial = SerialNumber;

        // 1) find matching camera in IdInlineCommunications.DeviceList by serial number
        int matchedIndex = -1;
        DiscoveryInformation? matchedInfo = default;

        // The index is kept as well as the info because OpenCamera takes a position in this same
        // list; the serial compare ignores case, so "ab12" matches "AB12".
        for (int i = 0; i < IdInlineCommunications.DeviceList.Count; i++)
        {
            var di = (DiscoveryInformation)IdInlineCommunications.DeviceList[i];
            var diSerial = di[DiscoveryProperties.DeviceSerialNumber];
            if (string.Equals(diSerial, targetSerial, StringComparison.OrdinalIgnoreCase))
            {
                matchedIndex = i;
                matchedInfo = di;
                break;
            }
        }

        // With no match, no camera is opened and DeviceConfiguration is left as it was.
        if (matchedIndex < 0)
        {
            throw new DeviceConnectException(DeviceSdkErrorCodes.DeviceConnectionFailed, $"Unable to find camera with serial number '{targetSerial}'.", ExceptionCategory.Operational);
        }

        // extract flip options (support both spellings: flipX/flipx, flipY/flipy)
        var paramList = parameters.ToList();
        var flipXValRaw = paramList.FirstOrDefault(parameter => parameter.Key.Equals("flipx", StringComparison.InvariantCultureIgnoreCase))?.Value;
        var flipYValRaw = paramList.FirstOrDefault(parameter => parameter.Key.Equals("flipy", StringComparison.InvariantCultureIgnoreCase))?.Value;
        // Any value whose text lowercases to "true" enables the flip: a bool true or the string
        // "TRUE" do, while "1", "yes" or a missing key leave it false.
        bool flipX = flipXValRaw?.ToString()?.ToLowerInvariant() == "true";
        bool flipY = flipYValRaw?.ToString()?.ToLowerInvariant() == "true";

        // 2) open camera with configured flip settings
        await IdInlineCommunications.OpenCamera(matchedIndex, flipX, flipY);

        // Set only after the camera opens, and ExecuteMeasurement throws while this is still null;
        // matchedInfo is non-null here, so the serial comes from discovery and targetSerial is
        // only a fallback.
        IdInlineCommunications.DeviceConfiguration = new IdtxDevice
        {
            SerialNumber = matchedInfo?[DiscoveryProperties.DeviceSerialNumber] ?? targetSerial,
            DeviceType = "IdInline",
        };

        // When no stored configuration loads from the data directory, a mock one is built from the
        // device just set up, so Connect still returns true.
        if (!IdInlineConfiguration.LoadConfiguration(lifecycle.ServiceSettings.DevicesDataDirectory))
        {
            IdInlineConfiguration.MockConfiguration(IdInlineCommunications.DeviceConfiguration);
        }

        RLog.Info($"Instrument Serial Number: {IdInlineCommunications.DeviceConfiguration.SerialNumber}");

        return true;
    }

    /// <summary>
    /// Stops the shared camera and always returns true.
    /// </summary>
    public override Task<bool> Disconnect()
    {
        Console.WriteLine("IdInlineDevice.Disconnect()");
        IdInlineCommunications.StopCamera();
        return Task.FromResult(true);
    }

    public override void DeviceRemoved()
    {

    }

    public override async Task ExecuteCommand(string commandKey, IEnumerable<DeviceOperationParameter>? parameters = null)
    {
        Console.WriteLine($"IdInlineDevice.Command {commandKey}, {string.Join(", ",
                              (parameters ?? []).Select(parameter => parameter.Value))}");

        await Task.Delay(2000);
    }

    public override async Task ExecuteCalibration(string calibrationKey, IEnumerable<DeviceOperationParameter>? parameters = null)
    {
        Console.WriteLine($"IdInlineDevice.Calibration {calibrationKey}, {string.Join(", ",
                              (parameters ?? []).Select(parameter => parameter.Value))}");

        await Task.Delay(2000);
    }

    /// <summary>
    /// Ignores its key, exposure and quality arguments. It takes the latest raw frame, crops it
    /// through IdInlineProcessing and re-encodes it as PNG; only Content is replaced, and the
    /// MimeType from GetImageData is passed through.
    /// </summary>
    public override Task<(byte[], string)> GetImage(string sourceKey, double? exposureTimeMilliseconds, double? quality = 1.0)
    {
        // get the raw image data
        (byte[] Content, string MimeType) imageData = IdInlineCommunications.GetImageData();

        // construct the bitmap image
        using (var bufferStream = new System.IO.MemoryStream())
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(IdInlineProcessing.CreateBitmapImageWithCrop(imageData.Content)));
            encoder.Save(bufferStream);
            imageData.Content = bufferStream.ToArray();
        }

        return Task.FromResult(SpinWait.SpinUntil(() => true, 1000) ? imageData : (Array.Empty<byte>(), "image/bmp"));
    }

    public override void StartImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = 1.0, string? mimeType = null, double? quality = null)
    {

    }

    public override void StopImageStream(string sourceKey)
    {

    }

    public override void ConfigureImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = null, string? mimeType = null, double? quality = null)
    {

    }

    /// <summary>
    /// Uses the same capture, crop and PNG path as GetImage, and StreamImages calls this once per
    /// frame.
    /// </summary>
    public override Task<(byte[], string)> GetImageStreamSnapshot(string sourceKey)
    {
        (byte[] Content, string MimeType) imageData = IdInlineCommunications.GetImageData();

        // construct the bitmap image
        using (var bufferStream = new System.IO.MemoryStream())
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(IdInlineProcessing.CreateBitmapImageWithCrop(imageData.Content)));
            encoder.Save(bufferStream);
            imageData.Content = bufferStream.ToArray();
        }

        return Task.FromResult(SpinWait.SpinUntil(() => true, 1000) ? imageData : (Array.Empty<byte>(), "image/bmp"));
    }

    /// <summary>
    /// Yields a snapshot roughly every 100 ms plus capture time, each stamped with the UTC time at
    /// which it is yielded.
    /// </summary>
    public override async IAsyncEnumerable<(byte[], string, DateTimeOffset)> StreamImages(string sourceKey, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            var (content, mime) = await GetImageStreamSnapshot(sourceKey);
            yield return (content!, mime, DateTimeOffset.UtcNow);
            // Cancellation during this delay makes Task.Delay throw, so the enumeration can end
            // with an exception rather than through the loop check.
            await Task.Delay(100, cancellationToken);
        }
    }

    /// <summary>
    /// Keys are matched exactly here and in the parameter loop below, unlike the case-insensitive
    /// flip keys in Connect; an unknown key, and tare once it finishes, fall through to a component
    /// of type Unknown.
    /// </summary>
    public override async Task<MeasurementComponent?> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceOperationParameter>? parameters = null)
    {
        Console.WriteLine($"IdInlineDevice.ExecuteMeasurement {measurementKey}, {string.Join(", ",
                              (parameters ?? []).Select(parameter => parameter.Value))}");

        switch (measurementKey)
        {
            case "measure":
                // Stops a measurement that runs before Connect has set DeviceConfiguration.
                ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineCommunications.DeviceConfiguration);

                // All three options default to true when a key is absent or when parameters is
                // null.
                bool align = true;
                bool expose = true;
                bool includeAttachments = true;

                if (parameters is not null)
                {
                    foreach (var parameter in parameters)
                    {
                        switch (parameter.Key)
                        {
                            case "align":
                                // Convert.ToBoolean accepts "true" or "false" in any case and bool
                                // values; a null value gives false, and other text such as "yes"
                                // throws FormatException.
                                align = Convert.ToBoolean(parameter.Value);
                                break;
                            case "expose":
                                expose = Convert.ToBoolean(parameter.Value);
                                break;
                            case "includeAttachments":
                                includeAttachments = Convert.ToBoolean(parameter.Value);
                                break;
                        }
                    }
                }

                // The measurement delay here is passed straight to TakeMeasurement.
                return await IdInlineMeasurements.TakeMeasurement(align, expose, includeAttachments, IdInlineConfiguration.MeasurementDelay, IdInlineCommunications.DeviceConfiguration!);
            // Tare reads no parameters; it awaits the tare and then returns the Unknown component
            // below.
            case "tare":
                await IdInlineMeasurements.Tare_Instrument_Async(10, IdInlineCommunications.DeviceConfiguration!);
                break;
        }

        return new MeasurementComponent { Type = MeasurementTypes.Unknown };
    }

    public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands()
    {
        return Task.FromResult(Array.Empty<DeviceCommandDefinition>().AsEnumerable());
    }

    public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers()
    {
        // These identifiers and parameter keys must stay in step with the switch cases in
        // ExecuteMeasurement, which match them exactly.
        return Task.FromResult<IEnumerable<DeviceCommandDefinition>>((new List<DeviceCommandDefinition>
        {
            new() { Identifier = "tare", Title = "IdInline Trigger", Category = "Correction" },
            new()
            {
                Identifier = "measure", Title = "IdInline Trigger", Category = "Measurement", Parameters =
                [
                    new DeviceOperationParameterDefinition { Key = "align", Type = DeviceOperationParameterTypes.Boolean, Description = "Auto align before measurement" },
                    new DeviceOperationParameterDefinition { Key = "expose", Type = DeviceOperationParameterTypes.Boolean, Description = "Auto expose before measurement" },
                    new DeviceOperationParameterDefinition { Key = "includeAttachments", Type = DeviceOperationParameterTypes.Boolean, Description = "Specify whether to include the attachments, such as images." },
                ]
            }
        }).AsEnumerable());
    }

    public override Task<IEnumerable<DeviceCalibrationDefinition>> GetCalibrations()
    {
        return Task.FromResult(Array.Empty<DeviceCalibrationDefinition>().AsEnumerable());
    }
}
