using Microsoft.AspNetCore.Mvc;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Requests;
using Jalsavo.ElementsHub.Host;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Porter.Business;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices;

[ApiVersion("1.0")]
[ApiController]
[Tags("Measurements")]
[Route("v{version:apiVersion}/devices/{deviceId}/measurement-triggers")]
public class ConnectedDevicesMeasurementTriggersV1Controller:ControllerBase
{
    /// <summary>
    /// Injected through the constructor and never reassigned.
    /// </summary>
    private IDevicesService                              devicesService;
    private IDevicesCommandsService                      devicesCommandsService;
    private AutoMapper.IMapper                           mapper;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectedDevicesMeasurementTriggersV1Controller"/> class.
    /// </summary>
    public ConnectedDevicesMeasurementTriggersV1Controller(
        IDevicesService                deviceService,
        IDevicesCommandsService        devicesCommandsService,
        AutoMapper.IMapper             mapper)
    {
        this.devicesService = deviceService;
        this.devicesCommandsService = devicesCommandsService;
        this.mapper = mapper;
    }
    
    /// <summary>
    /// Gets a list of measurement triggers that a connected device can execute.
    /// </summary>
    /// <param name="deviceId">The device identifier of a connected device.</param>
    [HttpGet(Order=1)]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK, "application/json")]
    [Log]
    [ErrorResponse]
    public async Task<ActionResult<IEnumerable<object>>> GetAvailableMeasurementTriggers(string deviceId)
    {
        // Lowercase cause device IDs are stored that way
        var lowerDeviceId = deviceId.ToLowerInvariant();
        
        // Get connected device
        var connectedDevice = this.devicesService.GetConnectedDevice(lowerDeviceId);
        
        // Check if connected device is there
        if (connectedDevice is null)
        { 
            // The lowercased ID appears in the message, so it can differ in case from the ID the
            // client sent.
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound,
                $"Connected device \"{lowerDeviceId}\" not found.");
        }
        
        // Read triggers
        var triggers = await connectedDevice.GetMeasurementTriggers();
        
        // Map to new output definition
        var mappedTriggers        = this.mapper.Map<IEnumerable<DeviceCommandDefinitionV1Dto>>(triggers);
        
        // The triggers are always mapped to the V1 DTO, so changes to the device entities do not
        // leak into this response.
        return Ok(mappedTriggers);
    }
    
    /// <summary>
    /// Trigger a measurement on a connected device.
    /// </summary>
    /// <param name="deviceId">The device identifier of a connected Device.</param>
    /// <param name="request">Parameter for the trigger measurement request.</param>
    [HttpPost]
    [ProducesBinaryResponseType(200, "application/octet-stream", "application/json")]
    [Log]
    [ErrorResponse]
    public async Task<ActionResult<object>> TriggerMeasurement(string deviceId, TriggerMeasurementRequestV1Dto request)
    {
        // Lowercase cause device IDs are stored that way
        var lowerDeviceId = deviceId.ToLowerInvariant();
        
        // Get connected device
        var connectedDevice = this.devicesService.GetConnectedDevice(lowerDeviceId);
        
        // Check if connected device is there
        if (connectedDevice is null)
        { 
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound,
                $"Connected device \"{lowerDeviceId}\" not found.");
        }

        // Get measurement triggers
        var triggers  = await connectedDevice.GetMeasurementTriggers();
        // Keys are matched exactly and case-sensitively, unlike the device ID, which is lowercased
        // first. The first match wins if several triggers share an identifier.
        var trigger = triggers.FirstOrDefault(definition => definition.Identifier == request.MeasurementKey);
        
        // A trigger the device does not offer is rejected before the measurement runs, so the
        // device is never sent an unknown key.
        if (trigger is null)
        {
            return new ApiNotFound(ErrorCodes.E15MeasurementTriggerNotFound,
                $"The measurement trigger \"{request.MeasurementKey}\" was not found in the available triggers of the device \"{lowerDeviceId}\".");
        }
        

        // Map parameters if given
        var parameters = request.Parameters == null
            ? null
            : this.mapper.Map<IEnumerable<DeviceOperationParameter>>(request.Parameters);

        // Trigger and wait for measurement
        var measurement = 
            await this.devicesCommandsService.ExecuteMeasurement(connectedDevice, request.MeasurementKey, parameters);

        // Wrap in a tuple for exporter
        var tuple =
            new MeasurementComponentMetaTuple()
            {
                Component = measurement,
                Meta = new MeasurementMeta()
                {
                    SourceIdentifier = measurement.SourceIdentifier
                }
            };
        
        // Choose output format
        switch (request.ContainerFormat)
        {
            // The export runs only after the measurement has finished. An unknown format is
            // reported only after the device has already measured.
            case MeasurementContainerFormats.RaeBinary:
                return await this.ProcessRaeBinary(tuple);
            case MeasurementContainerFormats.RaeJson:
                return await this.ProcessRaeJson(tuple);
            // Unknown container formats end in 400, while a missing device or trigger ends in 404.
            default:
                return new ApiBadRequest(ErrorCodes.E16ContainerFormatNotRecognized,
                    $"The container format \"{request.ContainerFormat}\" is not known.");
        }
    }
    
    /// <summary>
    /// Exports measurements in the RAE format with binary data.
    /// </summary>
    /// <param name="tuple">A tuple consisting of an <see cref="IMeasurementComponent"/> + meta information.</param>
    private async Task<ActionResult<object>> ProcessRaeBinary(MeasurementComponentMetaTuple tuple)
    {
        // The compression level applies only to the binary export. The JSON options have no such
        // setting.
        var options = new RaeBinaryExportOptions()
        {
            // Hard coded for now
            Language = "en-US",
            IncludeFiles = true,
            CompressionLevel = ExportCompressionLevel.Balanced,
        };

        // Convert tupel to RAE
        IEnumerable<ExportResult> results;
        byte[] data;
        var exporter = new RaeFileExporter();
        (results, data) =
            await exporter.ExportMeasurementsToByteArray(new[] { tuple }, options);

        // Error check
        var error = CheckForErrors(results);
        // Returns before any file is built, so a failed export never sends partial binary data.
        if (error is not null) return error;
        
        // The download name is the current UTC tick count, so two exports in the same tick get the
        // same name. The last argument turns on range processing, which lets clients resume or
        // partly fetch the file.
        return File(data,         
            "application/octet-stream", 
            $"{DateTimeOffset.UtcNow.Ticks}.rae",
            true);
    }
    
    /// <summary>
    /// Exports measurements in the RAE format with binary data as base64 string.
    /// </summary>
    /// <param name="tuple">A tuple consisting of an <see cref="IMeasurementComponent"/> + meta information.</param>
    private async Task<ActionResult<object>> ProcessRaeJson(MeasurementComponentMetaTuple tuple)
    {
        // Included files end up in the JSON as base64 text, so this response is larger than the
        // binary one for the same measurement.
        var options = new RaeJsonExportOptions()
        {
            // Hard coded for now
            Language = "en-US",
            IncludeFiles = true,
        };

        // Convert tupel to RAE
        IEnumerable<ExportResult> results;
        string json;
        var exporter = new RaeFileExporter();
        (results, json) =
            await exporter.ExportMeasurementsToJsonString(new[] { tuple }, options);

        // Error check
        var error = CheckForErrors(results);
        // On failure the error result replaces the JSON body completely.
        if (error is not null) return error;
        
        // The JSON string is written out as it is, without being serialized again, so it is not
        // quoted or escaped a second time.
        return Content(json,
            "application/json");
    }
    
    /// <summary>
    /// Checks a list of <see cref="ExportResult"/> for errors.
    /// </summary>
    private static ActionResult<object>? CheckForErrors(IEnumerable<ExportResult> rawResults)
    {
        // Materialised once so the Any check and the indexed loop read the same results without
        // enumerating the source twice.
        var results = rawResults.ToList();
        
        // Check for errors
        var hasErrors = results.Any(result => !result.Successful);
        if (hasErrors)
        {
            // Some measurements have failed, report the state of each
            var details = new Dictionary<string, object>();
            // Once any result fails, the details list every result, including the ones that
            // succeeded as "OK".
            for (var i = 0; i < results.Count; i++)
            {
                var result = results[i];
                // The key falls back to the position in the list when a result has no measurement
                // identifier. Two results with the same identifier share one key, so the later one
                // wins.
                details[result.MeasurementIdentifier ?? $"{i}"] = result.Successful
                    ? "OK"
                    : $"Error: {result.Exception?.GetType()} - {result.Exception?.Message}";
            }

            // Every failed export reports this error code and message, whichever measurement
            // failed and however it failed.
            return new ApiInternalServerError(ErrorCodes.E1DeviceScanNotFound, "The RAE file could not be created.",
                details);
        }

        // A null result means every export succeeded, and the callers then send the data.
        return null;
    }
}
