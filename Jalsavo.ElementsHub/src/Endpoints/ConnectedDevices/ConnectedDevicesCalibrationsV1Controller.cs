/*
 * Serves HTTP endpoints under a device route that list a connected device's calibrations, run one
 * of them, and report the status of each. Every action lowercases the route's device id, looks the
 * device up through the devices service, and returns a not-found error before doing any other
 * work. Calibration definitions come from the device object itself, while running a calibration
 * and reading stored status go through the calibration service. AutoMapper turns the resulting
 * entities into version 1 DTOs.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Requests;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCalibration;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices;

[ApiController]
[ApiVersion("1.0")]
[Tags("Calibrations")]
[Route("v{version:apiVersion}/devices/{deviceId}/calibrations")]
public class ConnectedDevicesCalibrationsV1Controller : ControllerBase
{
    private readonly IDevicesService _deviceService;
    private readonly IDevicesCalibrationService _devicesCalibrationService;
    private readonly IMapper _mapper;

    public ConnectedDevicesCalibrationsV1Controller(
        IDevicesService deviceService,
        IDevicesCalibrationService devicesCalibrationService,
        IMapper mapper)
    {
        _deviceService = deviceService;
        _devicesCalibrationService = devicesCalibrationService;
        _mapper = mapper;
    }

    [HttpGet(Order = 1)]
    [ProducesResponseType(typeof(IEnumerable<DeviceCalibrationDefinitionV1Dto>), StatusCodes.Status200OK)]
    [Log]
    public async Task<ActionResult<IEnumerable<DeviceCalibrationDefinitionV1Dto>>> GetAvailableCalibrations(
        string deviceId)
    {
        // The lookup and the not-found message both use the lowercased id, so "ABC" and "abc"
        // reach the same device.
        var normalizedDeviceId = deviceId.ToLowerInvariant();
        var device = _deviceService.GetConnectedDevice(normalizedDeviceId);
        if (device == null)
        {
            return new ApiNotFound(
                ErrorCodes.E5ConnectedDeviceNotFound,
                value: $"Connected device \"{normalizedDeviceId}\" not found.");
        }

        // Each definition the device returns becomes one DTO, so an empty list from the device
        // yields an empty 200 response rather than an error.
        var calibrations = await device.GetCalibrations();
        var calibrationsDtos = _mapper.Map<IEnumerable<DeviceCalibrationDefinitionV1Dto>>(calibrations);
        return Ok(calibrationsDtos);
    }

    [HttpPost]
    [ProducesResponseType(typeof(ExecuteCalibrationResponseV1Dto), StatusCodes.Status200OK)]
    [Log]
    public async Task<ActionResult<ExecuteCalibrationResponseV1Dto>> ExecuteCalibration(
        string deviceId,
        ExecuteCalibrationRequestV1Dto request)
    {
        var normalizedDeviceId = deviceId.ToLowerInvariant();
        var device = _deviceService.GetConnectedDevice(normalizedDeviceId);
        if (device == null)
        {
            return new ApiNotFound(
                ErrorCodes.E5ConnectedDeviceNotFound,
                value: $"Connected device \"{normalizedDeviceId}\" not found.");
        }

        // Pre-check: verify the calibration key exists in the device's available calibrations
        var availableCalibrations = await device.GetCalibrations();
        // Keys match by exact, case-sensitive string equality, so a request key "Zero" does not
        // match an identifier "zero". If identifiers repeat, the first one wins.
        var calibration = availableCalibrations.FirstOrDefault(d => d.Identifier == request.CalibrationKey);
        if (calibration == null)
        {
            return new ApiNotFound(
                ErrorCodes.E28CalibrationNotFound,
                value: $"The calibration key \"{request.CalibrationKey}\" was not found in the available calibrations of the device \"{normalizedDeviceId}\".");
        }

        // Map parameters from DTO if provided
        var parameters = request.Parameters != null
            ? _mapper.Map<IEnumerable<Jalsavo.Sdk.Devices.Business.Entities.DeviceOperationParameter>>(request.Parameters)
            : null;

        // The calibration runs only after both the device check and the key check pass. The
        // original key string is passed on, not the matched definition.
        await _devicesCalibrationService.ExecuteCalibration(device, request.CalibrationKey, parameters);

        // Success is set to true whenever the call above returns. A failure during execution
        // reaches the caller as an exception, not as this response.
        var response = new ExecuteCalibrationResponseV1Dto
        {
            CalibrationKey = request.CalibrationKey,
            Success = true
        };
        return Ok(response);
    }

    [HttpGet("status", Order = 2)]
    [ProducesResponseType(typeof(CalibrationStatusResponseV1Dto), StatusCodes.Status200OK)]
    [Log]
    public async Task<ActionResult<CalibrationStatusResponseV1Dto>> GetCalibrationStatus(
        string deviceId)
    {
        var normalizedDeviceId = deviceId.ToLowerInvariant();
        var device = _deviceService.GetConnectedDevice(normalizedDeviceId);
        if (device == null)
        {
            return new ApiNotFound(
                ErrorCodes.E5ConnectedDeviceNotFound,
                value: $"Connected device \"{normalizedDeviceId}\" not found.");
        }

        // Stored status is looked up by serial number and device class rather than by the route
        // id. It may come back null, and the loop below handles that case.
        var calibrationData = await _devicesCalibrationService.GetCalibrationStatus(device.SerialNumber, device.DeviceClass);
        // The definitions, not the stored records, decide which calibrations appear in the
        // response. A stored record whose key is not among the current definitions is never
        // reported.
        var availableCalibrations = await device.GetCalibrations();

        var calibrationInfos = new List<CalibrationInfoV1Dto>();
        foreach (var calibrationDefinition in availableCalibrations)
        {
            CalibrationInfo? calibrationInfo = null;
            // When calibrationData is null the lookup is skipped, and when the key is missing
            // TryGetValue leaves calibrationInfo null. Either way the default record below is
            // built.
            calibrationData?.Calibrations.TryGetValue(calibrationDefinition.Identifier, out calibrationInfo);

            // A calibration with no stored record is reported as NotCalibrated, taking its
            // intervals from the device's definition, so every available calibration appears
            // exactly once in the response.
            if (calibrationInfo == null)
            {
                calibrationInfo = new Jalsavo.Sdk.Devices.Business.Entities.CalibrationInfo
                {
                    CalibrationKey = calibrationDefinition.Identifier,
                    LastCalibrationTime = null,
                    Status = CalibrationStatus.NotCalibrated,
                    RecommendedInterval = calibrationDefinition.RecommendedInterval,
                    OverdueInterval = calibrationDefinition.OverdueInterval
                };
            }

            // Stored records and defaults go through the same mapping, so both kinds of entry
            // share one DTO shape.
            var calibrationInfoDto = _mapper.Map<CalibrationInfoV1Dto>(calibrationInfo);
            calibrationInfos.Add(calibrationInfoDto);
        }

        // DeviceId echoes the lowercased id, which may differ in case from the id in the request
        // URL.
        var response = new CalibrationStatusResponseV1Dto
        {
            DeviceId = normalizedDeviceId,
            DeviceSerialNumber = device.SerialNumber,
            Calibrations = calibrationInfos
        };
        return Ok(response);
    }
}
