/*
 * Exposes version 1 HTTP endpoints under v{version}/devices to list, read, connect and disconnect
 * devices. Each action hands its work to the injected devices service and maps the results into V1
 * DTOs with AutoMapper. Every action that takes a device id lowercases it with the invariant
 * culture before calling the service, so lookups use the same key however the client cased it.
 * Failed lookups return ApiNotFound with an error code. Disconnect turns a DeviceException into
 * ApiBadRequest, while the other actions let service exceptions propagate.
 */
using AutoMapper;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Requests;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Microsoft.AspNetCore.Mvc;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices;

/// <summary>
///     Version 1 of the devices controller
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Tags("ConnectedDevices")]
[Route("v{version:apiVersion}/devices")]
public class ConnectedDevicesV1Controller : ControllerBase
{
    private readonly IDevicesService _deviceService;
    private readonly IMapper _mapper;

    /// <summary>
    /// Both dependencies arrive through constructor injection and are kept for the controller's
    /// lifetime without null checks.
    /// </summary>
    public ConnectedDevicesV1Controller(IDevicesService deviceService, IMapper mapper)
    {
        _deviceService = deviceService;
        _mapper = mapper;
    }

    #region Connected devices

    /// <summary>
    ///     Get all connected devices
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<ConnectedDeviceV1Dto>), StatusCodes.Status200OK)]
    [Log]
    public IEnumerable<ConnectedDeviceV1Dto> GetConnectedDevices()
    {
        List<ConnectedDevice> connectedDevices = _deviceService.GetConnectedDevices();
        // The whole list is mapped in one call; an empty service list yields an empty 200 response
        // rather than a not-found.
        return _mapper.Map<IEnumerable<ConnectedDeviceV1Dto>>(connectedDevices);
    }

    /// <summary>
    ///     Get specific connected device
    /// </summary>
    [HttpGet("{deviceId}")]
    [ProducesResponseType(typeof(ConnectedDeviceV1Dto), StatusCodes.Status200OK)]
    [Log]
    public ActionResult<ConnectedDeviceV1Dto> GetConnectedDevice(string deviceId)
    {
        // For example "Cam-01" and "CAM-01" both become "cam-01", and that normalized form is what
        // the not-found message echoes back.
        string deviceIdLowerInv = deviceId.ToLowerInvariant();
        ConnectedDevice? connectedDevice = _deviceService.GetConnectedDevice(deviceIdLowerInv);

        if (connectedDevice is null)
        {
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound,
                $"Connected device \"{deviceIdLowerInv}\" not found.");
        }

        ConnectedDeviceV1Dto connectedDeviceDto = _mapper.Map<ConnectedDeviceV1Dto>(connectedDevice);

        return Ok(connectedDeviceDto);
    }

    /// <summary>
    ///     Get specific connected device property
    ///     Order 999 because .NET seems to map /v1/devices/snapshot as /{deviceId}/{propertyName} instead of
    ///     /snapshot/snapshot, so lowering order as work around, another could be just adding another snapshot controller
    /// </summary>
    [HttpGet("{deviceId}/{propertyName}", Order = 999)]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK)]
    [Log]
    public ActionResult<object> GetConnectedDeviceProperty(string deviceId, string propertyName)
    {
        string deviceIdLowerInv = deviceId.ToLowerInvariant();
        ConnectedDevice? connectedDevice = _deviceService.GetConnectedDevice(deviceIdLowerInv);

        if (connectedDevice is null)
        {
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound,
                $"Connected device \"{deviceIdLowerInv}\" not found.");
        }

        // The name is matched case-insensitively against the device's runtime type rather than the
        // declared ConnectedDevice type, so any casing of a property name resolves to the same
        // property.
        global::System.Reflection.PropertyInfo? prop =
            PropertyHelpers.GetPropertyCaseInsensitive(connectedDevice.GetType(), propertyName);
        if (prop is null)
        {
            return new ApiNotFound(ErrorCodes.E4DevicePropertyNotFound,
                $"Device property \"{propertyName}\" for device \"{deviceIdLowerInv}\" not found.");
        }

        // The value is read by reflection from this instance and returned as-is, without mapping
        // to a DTO.
        object? val = prop.GetValue(connectedDevice);
        return Ok(val);
    }

    /// <summary>
    ///     Connects a device
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(ConnectedDeviceV1Dto), StatusCodes.Status200OK)]
    [Log]
    public async Task<ActionResult<ConnectedDeviceV1Dto>> ConnectDevice(ConnectDeviceRequestV1Dto request)
    {
        string deviceIdLowerInv = request.DeviceIdentifier.ToLowerInvariant();

        // If the mapping yields null, an empty sequence is used instead, so the service always
        // receives a list.
        IEnumerable<DeviceOperationParameter> parameters =
            _mapper.Map<IEnumerable<DeviceOperationParameter>>(request.Parameters) ??
            Array.Empty<DeviceOperationParameter>();

        // Unlike disconnect, nothing is caught here, so a failure in the service propagates
        // instead of becoming a 400 response.
        ConnectedDevice connectedDevice = await _deviceService.ConnectDevice(deviceIdLowerInv,
            parameters.ToList());
        return _mapper.Map<ConnectedDeviceV1Dto>(connectedDevice);
    }

    /// <summary>
    ///     Disconnects a device
    /// </summary>
    [HttpDelete("{deviceId}")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(object), StatusCodes.Status400BadRequest)]
    [Log]
    public async Task<ActionResult<bool>> DisconnectDevice(string deviceId)
    {
        try
        {
            // The service's bool is returned unchanged as the 200 body. Only a DeviceException is
            // turned into a 400 carrying its error code and message; any other exception
            // propagates.
            bool result = await _deviceService.DisconnectDevice(deviceId.ToLowerInvariant());
            return Ok(result);
        }
        catch (DeviceException ex)
        {
            return new ApiBadRequest(ex.ErrorCode, ex.Message);
        }
    }

    #endregion
}
