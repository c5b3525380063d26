/*
 * Adapts a process-wide kernel communication object to the ConnectedDevice contract: calibrations,
 * commands, measurements and a live image stream each become command/subtype messages sent through
 * KernelCommunications.SendData, many with BSON-serialized payloads. Replies arrive
 * asynchronously, so calls that need a result clear a flag on the shared object
 * (CalibrationFinished, MeasurementReceived, the per-source image-updated flags), send the
 * request, and poll until the flag is set, a CommunicationError event supplies an exception, or a
 * timeout runs out. Image streaming keeps its settings in instance fields alongside the shared
 * IsLiveViewActive flag, and StartImageStream must run for a source before snapshots or
 * StreamImages are accepted for it. Timeouts and hardware communication errors report the device
 * as disconnected through NotifyDeviceDisconnected.
 */
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Converters;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Aesthetix.Kernel.Models;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Aesthetix.Business.DTOs;
using Jalsavo.Sdk.Devices.Aesthetix.Kernel.Models.Converters;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Helpers;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using StringHelpers = Jalsavo.DataVault.Entities.Base.Helpers.StringHelpers;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business;

/// <summary>
/// Every instance talks to the same AesthetixKernelCommunications.Instance, so the event
/// subscriptions made in the constructor stay active until DeviceRemoved removes them.
/// </summary>
public sealed class AesthetixDevice : ConnectedDevice
{
    /// <summary>
    /// The integer values are what the hardware receives: SwitchLedById sends the number as a
    /// string, so Specular goes out as "0" and AspecSpot as "8". The ring values are not ordered by
    /// angle (AspecRingAt0 is 6), so renumbering changes which physical LED a message addresses.
    /// </summary>
    private enum LedNames
    {
        Specular = 0,
        AspecRingAt60 = 1,
        AspecRingAt120 = 2,
        AspecRingAt180 = 3,
        AspecRingAt240 = 4,
        AspecRingAt300 = 5,
        AspecRingAt0 = 6,
        AspecLine = 7,
        AspecSpot = 8
    }

    /// <summary>
    /// Id holds the decimal string of a LedNames value, and IsOn selects the LED_ON or LED_OFF
    /// subtype in SendLedState.
    /// </summary>
    private struct Led
    {
        public string Id;
        public bool IsOn;
    }
    /// <summary>
    /// Set from the shared singleton, so its state flags (IsLiveViewActive, CalibrationFinished,
    /// MeasurementReceived) are common to every device instance in the process.
    /// </summary>
    public readonly AesthetixKernelCommunications KernelCommunications;

    /// <summary>
    /// Stored exposure time for the image stream.
    /// </summary>
    private double _storedExposureTime = 50;

    /// <summary>
    /// Stored source key for the image stream.
    /// </summary>
    private string _storedSourceKey = "";

    /// <summary>
    /// Stored scale factor for the image stream.
    /// </summary>
    private double _storedScaleFactor = 1;

    /// <summary>
    /// Stored MIME type for the image stream.
    /// </summary>
    private string _storedMimeType = "image/png";

    /// <summary>
    /// Stored quality for the image stream.
    /// </summary>
    private double _storedQuality = 0.85;

    /// <summary>
    /// Maps a calibration key to one or two kernel runs. For a DeviceClass other than "aesthetix",
    /// "white" and "height" return without sending anything, and "black" runs only START. Null
    /// parameters become an empty collection, and an unknown key throws E28 with the NotFound
    /// category.
    /// </summary>
    public override async Task ExecuteCalibration(string calibrationKey, IEnumerable<DeviceOperationParameter>? parameters = null)
    {
        switch (calibrationKey)
        {
            case "white":
                if (DeviceClass == "aesthetix")
                {
                    await RunCalibration(AesthetixKernelCommunications.SUBTYPE.WHITE, parameters ?? []);
                }

                break;
            case "black":
                // RunCalibration awaits completion before returning, so ASPEC starts only after
                // START has finished. If START times out or fails, the exception stops ASPEC from
                // running. Both runs receive the same parameters.
                await RunCalibration(AesthetixKernelCommunications.SUBTYPE.START, parameters ?? []);

                if (DeviceClass == "aesthetix")
                {
                    await RunCalibration(AesthetixKernelCommunications.SUBTYPE.ASPEC, parameters ?? []);
                }
                break;
            case "height":
                if (DeviceClass == "aesthetix")
                {
                    await RunCalibration(AesthetixKernelCommunications.SUBTYPE.RESET, parameters ?? []);
                }
                break;
            default:
                throw new DeviceCalibrationException(AesthetixErrorCodes.E28CalibrationNotFound, $"The calibration key \"{calibrationKey}\" does not exist.", ExceptionCategory.NotFound);
        }
    }

    /// <summary>
    /// Builds a BSON document of calibration targets and sends it with the PARAMETERS subtype. It
    /// then sends the calibration subtype and waits up to 60 s for the kernel to set
    /// CalibrationFinished, throwing on a communication error or a timeout.
    /// </summary>
    private async Task RunCalibration(AesthetixKernelCommunications.SUBTYPE calibrationType, IEnumerable<DeviceOperationParameter> parameters)
    {
        // Translates public parameter keys to kernel field names. Parameters with any other key
        // are dropped without error.
        var kernelKeys = new Dictionary<string, string>
        {
            { "reflectance", "radiance_factor" },
            { "gloss", "gloss_cal_target" },
            { "visualContrast", "visual_contrast_cal_target" },
            { "height", "height_cal_target" }
        };

        // Scales each value before sending. Reflectance and visual contrast are entered as
        // fractions (0.42 means 42 %), so 0.42 × 100 gives 42.00; gloss and height are multiplied
        // by 1.
        var ranges = new Dictionary<string, decimal>
        {
                { "reflectance", 100.0m },
                { "gloss", 1.0m },
                { "visualContrast", 100.0m },
                { "height", 1.0m }
        };
        // An ExpandoObject makes only the supplied keys into BSON fields. When no parameter
        // matches, an empty document is still sent.
        dynamic expando = new ExpandoObject();
        var calibrationValues = (IDictionary<string, object>)expando;

        foreach (var param in parameters)
        {
            if (kernelKeys.TryGetValue(param.Key, out var kernelKey))
            {
                var multiplier = ranges.GetValueOrDefault(param.Key, 1.0m);
                // Convert.ToDecimal throws on a value that cannot be converted, before anything is
                // sent. If a key appears twice, the later value overwrites the earlier one.
                var actualValue = Convert.ToDecimal(param.Value) * multiplier;
                calibrationValues[kernelKey] = actualValue;
            }
        }

        var calibrationDataStream = new MemoryStream();
        // Disposing the writer at the end of the block flushes the BSON into the stream, so
        // ToArray below sees the complete document.
        await using (var writer = new BsonDataWriter(calibrationDataStream))
        {
            JsonSerializer serializer = new();
            serializer.Serialize(writer, expando);
        }

        // Captured by the handler lambda. The event may fire synchronously inside SendData or
        // later, while the wait is in progress.
        Exception? communicationException = null;

        EventHandler <Exception>? handler = (object? sender, Exception exception) => communicationException = exception;

        // Subscribing before the first send catches errors raised by the send itself. The finally
        // block removes the handler on every exit path.
        KernelCommunications.CommunicationError += handler;
        try
        {
            KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST, AesthetixKernelCommunications.SUBTYPE.PARAMETERS, calibrationDataStream.ToArray());

            // Checked after each send, so a synchronous failure stops the sequence before the next
            // message goes out.
            if (communicationException != null)
                throw communicationException;

            // The flag is reset after the parameters are sent and before the trigger, so a
            // completion left over from an earlier run cannot satisfy this wait.
            KernelCommunications.CalibrationFinished = false;

            KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST, calibrationType, "");

            if (communicationException != null)
                throw communicationException;

            // Wait until the AesthetixKernelCommunications sets CalibrationFinished to true with a timeout of 60 seconds.
            var success = await WaitForFlagAsync(() => KernelCommunications.CalibrationFinished || communicationException != null, TimeSpan.FromMilliseconds(60_000));

            // The wait predicate also ends on a captured error, so this check comes first and a
            // communication error takes precedence over a timeout.
            if (communicationException != null)
                throw communicationException;

            // On a timeout, the E29 error is logged and the device is reported disconnected before
            // the exception is thrown with the HardwareError category.
            if (!success)
            {
                var e = new DeviceCalibrationException(AesthetixErrorCodes.E29CalibrationTimeout, $"The calibration failed due to a timeout after {60_000} ms.", ExceptionCategory.HardwareError);
                RLog.Error("Calibration timeout E29 occurred. Disconnecting from the device...");
                NotifyDeviceDisconnected();
                throw e;
            }
        }
        finally
        {
            // Removing the handler keeps later errors from being written into the variable of a
            // call that has already finished.
            KernelCommunications.CommunicationError -= handler;
        }
    }

    /// <summary>
    /// Binds to the singleton and sets the static Lifecycle, which every instance shares, so the
    /// most recently constructed device decides its value. It then subscribes to the kernel events
    /// and collects serial numbers and versions.
    /// </summary>
    public AesthetixDevice(ILifecycle? lifecycle)
    {
        KernelCommunications = AesthetixKernelCommunications.Instance;
        AesthetixKernelCommunications.Lifecycle = lifecycle;

        KernelCommunications.KernelStarting += KernelCommunicationsOnKernelStarting;
        KernelCommunications.KernelStopped += KernelCommunicationsOnKernelStopped;
        KernelCommunications.CommunicationError += KernelCommunicationsOnCommunicationError;

        // The set removes duplicates: the kernel's current serial plus every serial in the
        // settings, so a serial listed in both appears once. If the settings are null, only the
        // kernel serial, if any, is included.
        var normalizedSerials = new HashSet<string>();
        if (KernelCommunications.SerialNumber != null)
        {
            // SerialNumber is left unassigned when the kernel reports none.
            SerialNumber = KernelCommunications.SerialNumber;
            normalizedSerials.Add(KernelCommunications.SerialNumber);
        }
        foreach (var serial in KernelCommunications.AesthetixDeviceSettings?.SerialNumbers ?? [])
        {
            normalizedSerials.Add(serial);
        }
        SerialNumbers = normalizedSerials;

        // The firmware and software versions come from the settings and are null when the settings
        // are absent; the hardware version is always null.
        HardwareVersion = null;
        FirmwareVersion = KernelCommunications.AesthetixDeviceSettings?.FirmwareVersion;
        SoftwareVersion = KernelCommunications.AesthetixDeviceSettings?.SoftwareVersion;
    }

    /// <summary>
    /// Removes the same three method-group handlers that the constructor added. Method groups on
    /// the same instance compare equal, so the removal succeeds.
    /// </summary>
    public override void DeviceRemoved()
    {
        KernelCommunications.KernelStarting -= KernelCommunicationsOnKernelStarting;
        KernelCommunications.KernelStopped -= KernelCommunicationsOnKernelStopped;
        KernelCommunications.CommunicationError -= KernelCommunicationsOnCommunicationError;
    }

    /// <summary>
    /// The kernel stopping and the kernel starting both report this device as disconnected.
    /// </summary>
    private void KernelCommunicationsOnKernelStopped(object? sender, EventArgs e)
    {
        NotifyDeviceDisconnected();
    }

    private void KernelCommunicationsOnKernelStarting(object? sender, EventArgs e)
    {
        NotifyDeviceDisconnected();
    }

    /// <summary>
    /// Only a DeviceCommunicationException whose ErrorCode equals the numeric part of E38 causes a
    /// disconnect here. Other errors are left to the per-call handlers in RunCalibration and
    /// ExecuteMeasurement.
    /// </summary>
    private void KernelCommunicationsOnCommunicationError(object? sender, Exception exception)
    {
        if (exception is DeviceCommunicationException dcmEx && dcmEx.ErrorCode == ErrorHelpers.ExtractErrorNumber(AesthetixErrorCodes.E38UnableToCommunicateWithHardware))
        {
            RLog.Error("Device communication error E38 occurred. Disconnecting from the device...");
            NotifyDeviceDisconnected();
        }
    }

    /// <summary>
    /// Connect and Disconnect only return true. Disconnection is reported from the kernel event
    /// handlers and from the timeout paths.
    /// </summary>
    public override Task<bool> Connect(IEnumerable<DeviceOperationParameter>? parameters)
    {
        return Task.FromResult(true);
    }

    public override Task<bool> Disconnect()
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Checks the predicate before each delay, so a flag that is already set returns true at once.
    /// With the default 10 ms interval, a 60 s timeout allows about 6000 checks. A zero timeout
    /// returns false without calling the predicate.
    /// </summary>
    private static async Task<bool> WaitForFlagAsync(Func<bool> flagFunc, TimeSpan timeout, int pollIntervalMs = 10)
    {
        var sw = Stopwatch.StartNew();

        while (sw.Elapsed < timeout)
        {
            if (flagFunc())
                return true;

            await Task.Delay(pollIntervalMs);
        }

        return false; // timed out
    }

    /// <summary>
    /// Handles two command keys. Any other key passes through the switch without error and is only
    /// written to the console. The parameters are materialized once so that the repeated lookups do
    /// not enumerate the source again.
    /// </summary>
    public override async Task ExecuteCommand(string commandKey, IEnumerable<DeviceOperationParameter>? parameters = null)
    {
        var paramList = parameters?.ToList();
        switch (commandKey)
        {
            case "updateCalibrationValues":
                // Each lookup matches the key exactly; a missing parameter yields null, which
                // reaches the default arm of the switches below.
                var glossCalTargetParam = paramList?.FirstOrDefault(p => p.Key == "glossCalibrationTarget")?.Value;
                var visualContrastParam = paramList?.FirstOrDefault(p => p.Key == "visualContrastCalibrationTarget")?.Value;
                var radianceFactorParam = paramList?.FirstOrDefault(p => p.Key == "radianceFactor")?.Value;
                var heightParam = paramList?.FirstOrDefault(p => p.Key == "heightCalibrationTarget")?.Value;

                // A double is used as is, a string is parsed with the current culture, and a
                // JsonElement is accepted when it is a number. Null, an unparsable string, or a
                // boxed int or decimal keeps the stored target unchanged. The same rule applies to
                // the three assignments that follow.
                KernelCommunications.AesthetixDeviceSettings.GlossCalTarget = glossCalTargetParam switch
                {
                    double d => d,
                    string s when double.TryParse(s, out var parsed) => parsed,
                    JsonElement je when je.ValueKind == JsonValueKind.Number && je.TryGetDouble(out var jsonDouble) => jsonDouble,
                    _ => KernelCommunications.AesthetixDeviceSettings.GlossCalTarget // default
                };

                KernelCommunications.AesthetixDeviceSettings.VisualContrastCalTarget = visualContrastParam switch
                {
                    double d => d,
                    string s when double.TryParse(s, out var parsed) => parsed,
                    JsonElement je when je.ValueKind == JsonValueKind.Number && je.TryGetDouble(out var jsonDouble) => jsonDouble,
                    _ => KernelCommunications.AesthetixDeviceSettings.VisualContrastCalTarget // default
                };

                KernelCommunications.AesthetixDeviceSettings.RadianceFactor = radianceFactorParam switch
                {
                    double d => d,
                    string s when double.TryParse(s, out var parsed) => parsed,
                    JsonElement je when je.ValueKind == JsonValueKind.Number && je.TryGetDouble(out var jsonDouble) => jsonDouble,
                    _ => KernelCommunications.AesthetixDeviceSettings.RadianceFactor // default
                };

                KernelCommunications.AesthetixDeviceSettings.HeightCalTarget = heightParam switch
                {
                    double d => d,
                    string s when double.TryParse(s, out var parsed) => parsed,
                    JsonElement je when je.ValueKind == JsonValueKind.Number && je.TryGetDouble(out var jsonDouble) => jsonDouble,
                    _ => KernelCommunications.AesthetixDeviceSettings.HeightCalTarget // default
                };

                // All four stored targets are serialized, not only the ones supplied, so omitted
                // targets are sent with their previous values. The message is sent without waiting
                // for a reply and without subscribing to CommunicationError.
                var packageStream = new MemoryStream();
                await using (var writer = new BsonDataWriter(packageStream))
                {
                    JsonSerializer serializer = new();
                    serializer.Serialize(writer, new CalibrationJsonData
                    {
                        GlossCalibrationTarget = KernelCommunications.AesthetixDeviceSettings.GlossCalTarget,
                        VisualContrastCalibrationTarget = KernelCommunications.AesthetixDeviceSettings.VisualContrastCalTarget,
                        RadianceFactor = KernelCommunications.AesthetixDeviceSettings.RadianceFactor,
                        HeightCalibrationTarget = KernelCommunications.AesthetixDeviceSettings.HeightCalTarget
                    });
                }
                KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST,
                    AesthetixKernelCommunications.SUBTYPE.PARAMETERS, packageStream.ToArray());
                break;
            case "linearize":
                // Each array is parsed by ParseDoubleArray and is null when the parameter is
                // missing or has an unsupported type. The lengths of the two arrays are not
                // compared here.
                var glossAssignedParam = paramList?.FirstOrDefault(p => p.Key == "glossAssignedValues")?.Value;
                var glossMeasuredParam = paramList?.FirstOrDefault(p => p.Key == "glossMeasuredValues")?.Value;
                var glossAssignedValues = ParseDoubleArray(glossAssignedParam);
                var glossMeasuredValues = ParseDoubleArray(glossMeasuredParam);
                var linearizationStream = new MemoryStream();
                await using (var writer = new BsonDataWriter(linearizationStream))
                {
                    JsonSerializer serializer = new();
                    serializer.Serialize(writer, new LinearizationCurveJsonData
                    {
                        GlossAssignedValues = glossAssignedValues,
                        GlossMeasuredValues = glossMeasuredValues
                    });
                }
                // The curve goes out under the CURVE subtype, with no completion wait.
                KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST,
                    AesthetixKernelCommunications.SUBTYPE.CURVE, linearizationStream.ToArray());
                break;
        }

        // Logs every command key, including unhandled ones, with the parameter values joined by
        // commas; a null value appears as an empty entry.
        Console.WriteLine("AesthetixDevice.Command " + commandKey + ", " +
        string.Join(", ", (parameters ?? Array.Empty<DeviceOperationParameter>()).Select(parameter => parameter.Value)));
    }
    private static double[]? ParseDoubleArray(object? value) => value switch
    {
        double[] arr => arr,
        List<object> list => list.Select(Convert.ToDouble).ToArray(),
        object[] arr => arr.Select(Convert.ToDouble).ToArray(),
        JsonElement je when je.ValueKind == JsonValueKind.Array => je.EnumerateArray().Select(e => e.ValueKind switch
        {
            JsonValueKind.Number when e.TryGetDouble(out var d) => (double?)d,
            JsonValueKind.String when double.TryParse(e.GetString(), out var d) => d,
            _ => null
        }).Where(d => d.HasValue).Select(d => d!.Value).ToArray(),
        _ => null
    };



    /// <summary>
    /// Describes the two commands that ExecuteCommand handles. The parameter keys here must match
    /// the keys that ExecuteCommand looks up.
    /// </summary>
    public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands()
    {
        var commands = new List<DeviceCommandDefinition>
        {
            new()
            {
                Identifier = "updateCalibrationValues",
                Title = "Update Calibration Values",
                Category = "calibration",
                Parameters =
                [
                    new() {Key = "glossCalibrationTarget", Type = DeviceOperationParameterTypes.Float, Description = "Specify what gloss calibration target is used."},
                    new() {Key = "visualContrastCalibrationTarget", Type = DeviceOperationParameterTypes.Float, Description = "Specify what gloss visual contrast target is used."},
                    new() {Key = "radianceFactor", Type = DeviceOperationParameterTypes.Float, Description = "Specify what gloss radiance factor target is used."},
                    new() {Key = "heightCalibrationTarget", Type = DeviceOperationParameterTypes.Float, Description = "Specify what height calibration target is used."}
                ]
            },
            new()
            {
                Identifier = "linearize",
                Title = "Linearize",
                Category = "linearize",
                Parameters =
                [
                    new() {Key = "glossAssignedValues", Type = DeviceOperationParameterTypes.FloatList, Description = "Specify the gloss assigned values for the curve."},
                    new() {Key = "glossMeasuredValues", Type = DeviceOperationParameterTypes.FloatList, Description = "Specify the gloss measured values for the curve."}

                ]
            }
        };


        return Task.FromResult(commands.AsEnumerable());
    }

    /// <summary>
    /// The list depends on DeviceClass: "aesthetix" gets white, black and height,
    /// "aesthetix-inline" gets black only, and any other class gets an empty list.
    /// </summary>
    public override Task<IEnumerable<DeviceCalibrationDefinition>> GetCalibrations()
    {
        var calibrations = new List<DeviceCalibrationDefinition>();

        switch (DeviceClass)
        {
            case "aesthetix":
            {
                calibrations.AddRange([
                    new DeviceCalibrationDefinition
                    {
                        Identifier = "white",
                        Title = "White Calibration",
                        Description = "Performs white reference calibration using the white calibration standard.",
                        Category = "calibration",
                        Parameters = [
                            new()
                            {
                                // Entered as a fraction and multiplied by 100 in RunCalibration
                                // before it is sent as radiance_factor.
                                Key = "reflectance",
                                Description = "Percent, 0.42 ≙ 42 %",
                                Type = DeviceOperationParameterTypes.Float
                            },
                            new()
                            {
                                Key = "visualContrast",
                                Description = "Percent, 0.42 ≙ 42 %",
                                Type = DeviceOperationParameterTypes.Float
                            }
                        ],
                        RecommendedInterval = TimeSpan.FromDays(2),
                        OverdueInterval = TimeSpan.FromDays(7)
                    },
                    new DeviceCalibrationDefinition
                    {
                        Identifier = "black",
                        Title = "Black Calibration",
                        Description = "Performs black (specular and aspecular) reference calibration using the black calibration standard.",
                        Category = "calibration",
                        Parameters = [
                            new()
                            {
                                // Sent unscaled as gloss_cal_target.
                                Key = "gloss",
                                Description = "GU (Gloss Units)",
                                Type = DeviceOperationParameterTypes.Float
                            }
                        ],
                        RecommendedInterval = TimeSpan.FromDays(2),
                        OverdueInterval = TimeSpan.FromDays(7)
                    },
                    new DeviceCalibrationDefinition
                    {
                        Identifier = "height",
                        Title = "Height Calibration",
                        Description = "Performs height calibration using the texture standard.",
                        Category = "calibration",
                        Parameters = [
                            new()
                            {
                                // Sent unscaled as height_cal_target.
                                Key = "height",
                                Description = "µm",
                                Type = DeviceOperationParameterTypes.Float
                            }
                        ],
                        RecommendedInterval = TimeSpan.FromDays(2),
                        OverdueInterval = TimeSpan.FromDays(7)
                    }
                ]);
                break;
            }
            // For this class, ExecuteCalibration's black calibration runs START only, which
            // matches the specular-only description.
            case "aesthetix-inline":
            {
                calibrations.Add(   new DeviceCalibrationDefinition
                    {
                        Identifier = "black",
                        Title = "Black Calibration",
                        Description = "Performs black (specular) reference calibration using the black calibration standard.",
                        Category = "calibration",
                        Parameters = [
                            new()
                            {
                                Key = "gloss",
                                Description = "GU (Gloss Units)",
                                Type = DeviceOperationParameterTypes.Float
                            }
                        ],
                        RecommendedInterval = TimeSpan.FromDays(2),
                        OverdueInterval = TimeSpan.FromDays(7)
                });
                break;
            }
        }

        return Task.FromResult(calibrations.AsEnumerable());
    }

    /// <summary>
    ///     Sets the on off state of the given led
    /// </summary>
    /// <param name="ledId">Id of the led.</param>
    /// <param name="state">On off state of the led</param>
    private void SwitchLedById(LedNames ledId, bool state)
    {
        // Converts the enum to its number, so AspecRingAt0 becomes Id "6".
        var led = new Led
        {
            Id = ((int)ledId).ToString(),
            IsOn = state
        };

        SendLedState(led);
    }

    /// <summary>
    /// Sends one message per ring LED, six in total. AspecLine and AspecSpot are not changed.
    /// </summary>
    public void AllRingLedsSwitch(bool state)
    {
        SwitchLedById(LedNames.AspecRingAt0, state);
        SwitchLedById(LedNames.AspecRingAt60, state);
        SwitchLedById(LedNames.AspecRingAt120, state);
        SwitchLedById(LedNames.AspecRingAt180, state);
        SwitchLedById(LedNames.AspecRingAt240, state);
        SwitchLedById(LedNames.AspecRingAt300, state);
    }

    /// <summary>
    /// Switches only LED id "0".
    /// </summary>
    public void SpecLedSwitch(bool state)
    {
        SwitchLedById(LedNames.Specular, state);
    }

    /// <summary>
    /// Each call sends a separate HARDWARE_REQUEST message; the LED state is encoded in the
    /// subtype, not in the payload.
    /// </summary>
    private void SendLedState(Led led)
    {
        KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.HARDWARE_REQUEST, led.IsOn ? AesthetixKernelCommunications.SUBTYPE.LED_ON : AesthetixKernelCommunications.SUBTYPE.LED_OFF, led.Id);
    }

    /// <summary>
    /// Builds a single "measure" trigger. For the "aesthetix" class, an extra boolean parameter is
    /// added to that trigger's parameter list.
    /// </summary>
    public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers()
    {
        var measurementTriggers = new List<DeviceCommandDefinition>
        {
            new()
            {
                Identifier = "measure",
                Title = "Measure",
                Category = "measure",
                Parameters = [
                    new() {Key = "metricGroupKeys", Type = DeviceOperationParameterTypes.StringList, Description = "Specify the metric group keys measured."},
                ]
            }
        };
        // First() always finds the single trigger created just above.
        var measurement = measurementTriggers.First();
        if (DeviceClass == "aesthetix")
        {
            measurement.Parameters.Add(new DeviceOperationParameterDefinition() { Key = "includeAttachments", Type = DeviceOperationParameterTypes.Boolean, Description = "Specify whether to include the attachments, such as images."});
        }
        return Task.FromResult(measurementTriggers.AsEnumerable());
    }

    /// <summary>
    ///     Measures with this instrument with the given metric group keys. The instrument must be set up to be able to
    ///     measure these metrics. Calibrate the instrument first. The result includes measurements for all metrics in the given
    ///     metric groups.
    /// </summary>
    /// <param name="measurementKey">Id of the measurement trigger.</param>
    /// <param name="parameters">List of metric group keys identifying the metrics.</param>
    /// <returns>Returns the measurement result as a metrics component.</returns>
    /// <exception cref="DeviceMeasureException"></exception>
    /// <exception cref="DeviceCommunicationException"></exception>
    public override Task<MeasurementComponent> ExecuteMeasurement(string measurementKey,
        IEnumerable<DeviceOperationParameter>? parameters = null)
    {
        // The keys are parsed before any communication. A missing, unparsable or empty list throws
        // E27 with the InvalidRequestData category.
        var metricGroupKeys = AesthetixHelpers.ParseMetricIdsArray(parameters?.FirstOrDefault(p => p.Key == "metricGroupKeys")?.Value);
        // Falls back to an empty collection when parsing returns null; the check below rejects
        // that case.
        var metricGroupKeysList = metricGroupKeys != null ? new ObservableCollection<MetricIds>(metricGroupKeys) : [];
        if (metricGroupKeys == null || metricGroupKeys.Length == 0)
        {
            throw new DeviceMeasureException(AesthetixErrorCodes.E27NoMetricGroupKeySpecified,
                "No metric group key has been specified.", ExceptionCategory.InvalidRequestData);
        }

        RLog.Info("Taking a measurement with the following metric IDs: {keys}",
            string.Join(", ", metricGroupKeysList.Select(m => m.ToString())));

        // Uses the same error-capture pattern as RunCalibration: the handler records an exception
        // raised while the request is being processed.
        Exception? communicationException = null;

        EventHandler<Exception>? handler = (object? sender, Exception exception) => communicationException = exception;

        KernelCommunications.CommunicationError += handler;
        try
        {
            // The order matters: the device is configured for the metric groups,
            // MeasurementReceived is cleared, and only then is the request sent, so a result left
            // over from an earlier measurement cannot end the wait.
            KernelCommunications.ConfigureDeviceForModule(metricGroupKeysList);
            KernelCommunications.MeasurementReceived = false;

            KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.MEASUREMENT_REQUEST,
                AesthetixKernelCommunications.SUBTYPE.NO_SUBTYPE, "");

            // SpinWait.SpinUntil blocks the calling thread for up to 60 s; the method then returns
            // an already completed Task. When neither the result nor an error arrives, E39 is
            // logged, the device is reported disconnected, and the exception is thrown.
            if (!SpinWait.SpinUntil(() => KernelCommunications.MeasurementReceived || communicationException != null, 60_000))
            {
                var e = new DeviceMeasureException(AesthetixErrorCodes.E39MeasurementTimeout, $"The measurement failed due to a timeout after {60_000} ms.", ExceptionCategory.HardwareError);
                RLog.Error("Measurement timeout E39 occurred. Disconnecting from the device...");
                NotifyDeviceDisconnected();
                throw e;
            }

            // The wait also ends when an error is captured, so this check runs before the result
            // is read.
            if (communicationException != null)
                throw communicationException;

            // A missing result throws E40 with the HardwareError category.
            if (KernelCommunications.LastAesthetixResult == null)
            {
                throw new DeviceMeasureException(AesthetixErrorCodes.E40DeviceReturnedEmptyResult,
                    $"The instrument returned an empty result. This probably means that device communication is not working. Please check all cables and connections and retry the process.", ExceptionCategory.HardwareError);
            }

            // Each measurement error is logged as its key followed by indented key/value lines.
            // The error_code value is compared as text, so both the number 4 and the string "4"
            // match. Other errors are only logged and do not stop the conversion.
            var hasErrorCode4 = false;
            if (KernelCommunications.LastAesthetixResult.MeasurementErrors?.Count > 0)
            {
                foreach (var error in KernelCommunications.LastAesthetixResult.MeasurementErrors)
                {
                    string msg = $"Aesthetix measurement error\n  - {error.Key}";
                    msg = (error.Value ?? new Dictionary<string, object>()).Aggregate(msg, (current, kvp) => current + $"\n    {kvp.Key}: {kvp.Value}");
                    RLog.Error(msg);
                    hasErrorCode4 = hasErrorCode4 || error.Value?.Any(kvp => kvp.Key == "error_code" && $"{kvp.Value}" == "4") == true;
                }
            }
            if (hasErrorCode4)
            {
                // Thrown inside the try block, so the catch below reports the disconnect, because
                // no event supplied this exception.
                throw new DeviceCommunicationException(AesthetixErrorCodes.E38UnableToCommunicateWithHardware, "Unable to communicate with the hardware. The device may be unplugged. Please reconnect the device.", ExceptionCategory.Communication);
            }

            // Convert Aesthetix measurement JSON to DataVault measurement component
            return Task.FromResult(MeasurementComponentToResultConverter.ConvertToMeasurementComponent(KernelCommunications.LastAesthetixResult));
        }
        catch (DeviceCommunicationException)
        {
            // Catches every DeviceCommunicationException from the try block, including one
            // captured from the event and rethrown above. When it came through the event, the
            // class-level handler has already seen it, so the disconnect is reported here only
            // when it did not.
            if (communicationException == null)
            {
                // E38 occurred but was not invoked as an event, so we need to disconnect manually here
                RLog.Error("Device communication error occurred. Disconnecting from the device...");
                NotifyDeviceDisconnected();
            }
            throw;
        }
        finally
        {
            // Removes the per-call handler on success, on every exception, and on a timeout.
            KernelCommunications.CommunicationError -= handler;
        }
    }

    /// <summary>
    /// Starts the image stream for this device.
    /// Typically used to display a live image stream.
    /// </summary>
    /// <param name="sourceKey">
    /// The key identifying the channel or source from which to fetch the image.
    /// The naming of channels can be found in the device-settings.json in the assets folder.
    /// </param>
    /// <param name="exposureTimeMilliseconds">The exposure time of the image in milliseconds.</param>
    /// <param name="scaleFactor">The factor by which the image should be scaled.</param>
    /// <param name="mimeType">The mime type of the retrieved image.</param>
    /// <param name="quality">(Optional) the quality of the image.</param>

    public override void StartImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = 1, string? mimeType = null, double? quality = null)
    {
        // normalizedSourceKey camelCase - lowerCase (case-insensitive)
        var normalizedSourceKey = StringHelpers.ToUpperCamelCase(sourceKey.ToLower());
        // Only the values supplied replace the stored settings; nulls keep the previous exposure,
        // scale, MIME type and quality.
        if (exposureTimeMilliseconds.HasValue)
        {
            _storedExposureTime = exposureTimeMilliseconds.Value;
        }
        if (scaleFactor.HasValue)
        {
            // The scale is clamped to the range 0.1 to 1.0, so 2.0 becomes 1.0 and 0.05 becomes
            // 0.1.
            _storedScaleFactor = Math.Clamp(scaleFactor.Value, 0.1, 1.0);
        }
        if (!string.IsNullOrEmpty(mimeType))
        {
            _storedMimeType = mimeType;
        }
        if (quality.HasValue)
        {
            _storedQuality = quality.Value;
        }

        // When no live view is running, it is started synchronously by blocking on
        // Task.Run(...).Wait(). When a different source is active, that source is stopped first
        // and the new one is started. When the same source is active, only the exposure is sent
        // again.
        if (!KernelCommunications.IsLiveViewActive)
        {
            Task.Run(async () => await StartLiveView(normalizedSourceKey)).Wait();
        }
        else if (!normalizedSourceKey.Equals(_storedSourceKey, StringComparison.InvariantCultureIgnoreCase))
        {
            // Stop the set stream if it's different from the requested one
            StopImageStream(_storedSourceKey);
            // StopImageStream has cleared IsLiveViewActive at this point, so StartLiveView runs
            // its full start sequence for the new source.
            Task.Run(async () => await StartLiveView(normalizedSourceKey)).Wait();
        }
        // Stored after the start so that the stop above is matched against the previous key.
        _storedSourceKey = normalizedSourceKey;
        // Runs on every call. A key other than aspec or spec throws ArgumentException here, after
        // the LEDs and the live view have already been started.
        SendExposureSettings(normalizedSourceKey, _storedExposureTime);
    }

    /// <summary>
    /// Stops the image stream for this device.
    /// Typically used to stop the display of a live image stream.
    /// </summary>
    /// <param name="sourceKey">
    /// The key identifying the channel or source from which to fetch the image whose stream should be stopped.
    /// The naming of channels can be found in the device-settings.json in the assets folder.
    /// </param>
    public override void StopImageStream(string sourceKey)
    {
        // Does nothing when no live view is running or when the key is not the active one; the
        // comparison ignores case.
        if (!KernelCommunications.IsLiveViewActive)
            return;

        // Check if the stream to stop is the one that's set
        if (!sourceKey.Equals(_storedSourceKey, StringComparison.InvariantCultureIgnoreCase))
            return;

        // Sends STOP, switches both LED groups off, and then clears the shared flag and the stored
        // key so that a later start begins from scratch.
        KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.DISPLAY_REQUEST, AesthetixKernelCommunications.SUBTYPE.STOP, "");

        // Switch the corresponding LEDs off
        AllRingLedsSwitch(false);
        SpecLedSwitch(false);

        KernelCommunications.IsLiveViewActive = false;
        _storedSourceKey = "";
    }

    /// <summary>
    /// Configures the image stream for this device.
    /// </summary>
    /// <param name="sourceKey">
    /// The key identifying the channel or source from which to fetch the image.
    /// The naming of channels can be found in the device-settings.json in the assets folder.
    /// </param>
    /// <param name="exposureTimeMilliseconds">The exposure time of the image in milliseconds.</param>
    /// <param name="scaleFactor">The factor by which the image should be scaled.</param>
    /// <param name="mimeType">The mime type of the retrieved image.</param>
    /// <param name="quality">(Optional) the quality of the image.</param>
    public override void ConfigureImageStream(string sourceKey, double? exposureTimeMilliseconds, double? scaleFactor = null, string? mimeType = null, double? quality = null)
    {
        // Normalize sourceKey to lowercase for case-insensitive comparison
        var normalizedSourceKey = StringHelpers.ToUpperCamelCase(sourceKey.ToLower());

        // Ignored unless a live view is running for the same normalized key. Exposure is sent to
        // the device immediately; scale, MIME type and quality only affect later image retrieval.
        if (!KernelCommunications.IsLiveViewActive ||
            !normalizedSourceKey.Equals(_storedSourceKey, StringComparison.InvariantCultureIgnoreCase))
            return;

        if (exposureTimeMilliseconds.HasValue)
        {
            _storedExposureTime = exposureTimeMilliseconds.Value;
            SendExposureSettings(normalizedSourceKey, _storedExposureTime);
        }

        if (scaleFactor.HasValue)
        {
            _storedScaleFactor = Math.Clamp(scaleFactor.Value, 0.1, 1.0);
        }

        if (!string.IsNullOrEmpty(mimeType))
        {
            _storedMimeType = mimeType;
        }

        if (quality.HasValue)
        {
            _storedQuality = quality.Value;
        }
    }


    /// <summary>
    /// Gets the image from this device.
    /// </summary>
    /// <param name="sourceKeyRaw">
    /// The key identifying the channel or source from which to fetch the image.
    /// The naming of channels can be found in the device-settings.json in the assets folder.
    /// </param>
    /// <param name="exposureTimeMilliseconds">(Optional) the exposure time of the image.</param>
    /// <param name="quality">The image quality (0 is worst, 1 is best).</param>
    /// <returns>The image bytes and the mime type as a tuple.</returns>
    /// <exception cref="DeviceImageException"></exception>
    public override Task<(byte[], string)> GetImage(string sourceKeyRaw, double? exposureTimeMilliseconds, double? quality = 1)
    {
        // Always throws E35 with the NotSupported category; images are available only through the
        // image stream methods.
        throw new DeviceImageException(AesthetixErrorCodes.E35AesthetixImageStreamRequired, "The get-image method is deprecated for Aesthetix devices. Please use the image-stream functionality instead.", ExceptionCategory.NotSupported);
    }

    /// <summary>
    /// The checks run in order: the inline class throws E34, an inactive or different source throws
    /// E36, and lost hardware throws E38 without reporting a disconnect here.
    /// </summary>
    public override Task<(byte[], string)> GetImageStreamSnapshot(string sourceKey)
    {
        // Check if this is aesthetix-inline device
        if (DeviceClass == "aesthetix-inline")
        {
            throw new DeviceImageException(AesthetixErrorCodes.E34ImagesNotSupported, "Images are not supported for the Aesthetix Inline device.", ExceptionCategory.NotAllowed);
        }

        // Check if live view is active and images are being streamed
        if (!KernelCommunications.IsLiveViewActive ||
            !sourceKey.Equals(_storedSourceKey, StringComparison.InvariantCultureIgnoreCase))
        {
            throw new DeviceImageException(AesthetixErrorCodes.E36ImageStreamNotActive, $"Image stream for source '{sourceKey}' is not active. Start the stream first using the start stream functionality.", ExceptionCategory.NotAllowed);
        }

        // Check hardware connection; if image does not update, disconnect device
        if (!KernelCommunications.IsHardwareConnected)
            throw new DeviceCommunicationException(AesthetixErrorCodes.E38UnableToCommunicateWithHardware, "Unable to get image snapshot. The device may be unplugged. Please reconnect the device.", ExceptionCategory.Communication);

        // Blocks for up to 10 s on the source's image-updated flag. The flag is not cleared first,
        // so a flag still set from an earlier frame satisfies the wait at once. On a timeout, the
        // device is reported disconnected and E41 is thrown.
        var imageUpdated = SpinWait.SpinUntil(() => GetWaitingCheck(sourceKey), 10_000);
        if (!imageUpdated)
        {
            NotifyDeviceDisconnected();

            throw new DeviceImageException(AesthetixErrorCodes.E41NoImageReceived, $"There was an error while receiving an image from '{sourceKey}'. Please check the connection and try again.", ExceptionCategory.Communication);
        }

        // Uses the stored MIME type, scale and quality, and passes false, as StreamImages does for
        // a freshly received frame.
        return Task.FromResult(KernelCommunications.GetImage(sourceKey, _storedMimeType, _storedScaleFactor, _storedQuality, false));
    }

    /// <summary>
    /// Converts milliseconds to microseconds and formats them with the invariant culture so the
    /// decimal point is always '.'. For example, 50 ms becomes "aspec 50000" and 0.5 ms becomes
    /// "spec 500". Any other key throws ArgumentException.
    /// </summary>
    private void SendExposureSettings(string sourceKey, double exposureMs)
    {
        // Expected conversion happening from exposureMs to µs
        var us = exposureMs * 1000.0;
        var exposureMicros = us.ToString(CultureInfo.InvariantCulture);
        var exposureCommand = sourceKey.ToLowerInvariant() switch
        {
            "aspec" => $"aspec {exposureMicros}",
            "spec" => $"spec {exposureMicros}",
            _ => throw new ArgumentException("Invalid source key", nameof(sourceKey))
        };

        KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.SETTINGS_REQUEST,
            AesthetixKernelCommunications.SUBTYPE.TIME, exposureCommand);
    }

    /// <summary>
    /// Checks whether a new image has been received for the given source
    /// </summary>
    /// <param name="sourceKey">Key of the source this is run for</param>
    /// <returns>True if the image of the source was updated</returns>
    private bool GetWaitingCheck(string sourceKey)
    {
        // The comparison ignores case. Any other key returns false, so waits on that key always
        // run to their timeout.
        return sourceKey.ToLowerInvariant() switch
        {
            "aspec" => KernelCommunications.IsAspecImageUpdated,
            "spec" => KernelCommunications.IsSpecImageUpdated,
            _ => false
        };
    }

    /// <summary>
    /// Starts the aesthetix live view stream
    /// </summary>
    /// <param name="sourceKey">Key of the source of the stream</param>
    /// <returns>Task that can be waited on.</returns>
    private async Task StartLiveView(string sourceKey)
    {
        // Start the source specific LEDs
        switch (sourceKey.ToLowerInvariant())
        {
            // For aspec, the specular LED is switched off before the ring is switched on; spec
            // does the reverse. Any other key leaves the LEDs unchanged.
            case "aspec":
            {
                SpecLedSwitch(false);
                AllRingLedsSwitch(true);
                break;
            }
            case "spec":
            {
                AllRingLedsSwitch(false);
                SpecLedSwitch(true);
                break;
            }
        }

        // Wait a bit for the image to stabalize
        Thread.Sleep(1000);

        // Start the live view
        KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.DISPLAY_REQUEST, AesthetixKernelCommunications.SUBTYPE.START, "");

        // Enable phase shift for aspec as default
        var phaseShiftRequest = new LiveViewJson
        {
            IsAspecCameraRunning = sourceKey == "Aspec",
            IsSpecCameraRunning = sourceKey == "Spec",
            IsAspecAutoExposureEnabled = false,
            IsSpecAutoExposureEnabled = false,
        };

        // The camera flags above use exact, case-sensitive comparisons, so only "Aspec" or "Spec"
        // sets a flag; StartImageStream passes its normalized key. The request is BSON-encoded and
        // sent as PHASE_SHIFT_REQUEST parameters.
        var packageStream = new MemoryStream();
        await using (var writer = new BsonDataWriter(packageStream))
        {
            JsonSerializer serializer = new();
            serializer.Serialize(writer, phaseShiftRequest);
        }

        KernelCommunications.SendData(AesthetixKernelCommunications.COMMAND.PHASE_SHIFT_REQUEST, AesthetixKernelCommunications.SUBTYPE.PARAMETERS, packageStream.ToArray());

        // Set only after every message has been sent, so an exception earlier in the method leaves
        // live view marked inactive.
        KernelCommunications.IsLiveViewActive = true;
    }

    /// <summary>
    /// Streams images (as a stream) from this device.
    /// Caller is responsible for enumerating items with <c>await foreach</c> and disposing the enumerator (e.g., with <c>await using</c>) to stop the stream.
    /// </summary>
    /// <param name="sourceKey">
    /// The key identifying the channel or source from which to fetch the image.
    /// The naming of channels can be found in the device-settings.json in the assets folder.
    /// </param>
    /// <param name="cancellationToken">(Optional) the cancellation token for the image stream.</param>
    /// <returns>
    /// An asynchronous stream of tuples:
    /// - image: byte array of the image,
    /// - mimeType: mime type of the image (e.g., image/png, image/jpeg),
    /// - timestamp: the time when the image frame was received.
    /// </returns>
    /// <exception cref="DeviceImageException">Thrown when live view/streaming is not active for the specified source.</exception>
    /// <exception cref="DeviceCommunicationException">Thrown when the device hardware is not reachable.</exception>
    public override async IAsyncEnumerable<(byte[], string, DateTimeOffset)> StreamImages(string sourceKey, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Check if this is aesthetix-inline device
        if (DeviceClass == "aesthetix-inline")
        {
            // In an async iterator, these checks run on the first MoveNextAsync call, not when
            // StreamImages is called.
            throw new DeviceImageException(AesthetixErrorCodes.E34ImagesNotSupported, "Images are not supported for the Aesthetix Inline device.", ExceptionCategory.NotAllowed);
        }

        if (!KernelCommunications.IsLiveViewActive || !sourceKey.Equals(_storedSourceKey, StringComparison.InvariantCultureIgnoreCase))
        {
            throw new DeviceImageException(AesthetixErrorCodes.E36ImageStreamNotActive, $"Image stream for source '{sourceKey}' is not active. Start the stream first using StartImageStream().", ExceptionCategory.NotAllowed);
        }

        // Produces one frame per iteration until cancellation is requested. Lost hardware throws
        // E38 without reporting a disconnect.
        while (!cancellationToken.IsCancellationRequested)
        {
            if (!KernelCommunications.IsHardwareConnected)
                throw new DeviceCommunicationException(AesthetixErrorCodes.E38UnableToCommunicateWithHardware, "Unable to stream images. The device may be unplugged. Please reconnect the device.", ExceptionCategory.Communication);

            // Both flags are cleared before the wait, so only a frame that arrives after this
            // point counts as new.
            KernelCommunications.IsAspecImageUpdated = false;
            KernelCommunications.IsSpecImageUpdated = false;

            // SpinUntil occupies a thread-pool thread for up to 10 s per frame and also stops
            // spinning as soon as cancellation is requested.
            var imageUpdated = await Task.Run(() => SpinWait.SpinUntil(() => GetWaitingCheck(sourceKey) || cancellationToken.IsCancellationRequested, 10_000), cancellationToken);

            // Cancellation ends the stream without an exception.
            if (cancellationToken.IsCancellationRequested)
                yield break;

            // No image retrieved
            if (!imageUpdated)
            {
                // A timeout does not end the stream, unlike GetImageStreamSnapshot: a frame
                // fetched with true is yielded, and the loop continues.
                var (imageBytesTimeout, mimeTimeout) = KernelCommunications.GetImage(sourceKey, _storedMimeType, _storedScaleFactor, _storedQuality, true);
                yield return (imageBytesTimeout, mimeTimeout, DateTimeOffset.UtcNow);
                continue;
            }

            // A new frame was signalled, so it is fetched with false and yielded with the current
            // UTC time.
            var (imageBytes, mime) = KernelCommunications.GetImage(sourceKey, _storedMimeType, _storedScaleFactor, _storedQuality, false);

            yield return (imageBytes, mime, DateTimeOffset.UtcNow);
        }
    }


}
