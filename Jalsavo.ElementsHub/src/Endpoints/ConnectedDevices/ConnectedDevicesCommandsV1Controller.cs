/*
 * Serves GET requests that list the commands a connected device offers, as JSON. The route's
 * device id is lowercased and looked up through the devices service, and a not-found error is
 * returned when no device matches. Otherwise the device's commands are fetched asynchronously and
 * mapped to version 1 command definition DTOs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite.Definitions;
using Jalsavo.Sdk.Devices.Business.Services.Devices;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices;

[ApiController]
[ApiVersion("1.0")]
[Tags("Commands")]
[Route("v{version:apiVersion}/devices/{deviceId}/commands")]
public class ConnectedDevicesCommandsV1Controller : ControllerBase
{
    private readonly IDevicesService devicesService;
    private readonly IMapper mapper;

    public ConnectedDevicesCommandsV1Controller(IDevicesService deviceService, IMapper mapper)
    {
        devicesService = deviceService;
        this.mapper = mapper;
    }

    [HttpGet(Order = 1)]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK, "application/json")]
    [Log]
    public async Task<ActionResult<IEnumerable<object>>> GetAvailableCommands(string deviceId)
    {
        // The normalized id is used for both the lookup and the error text, so a request for
        // "Cam-01" reports "cam-01" as not found.
        var normalizedDeviceId = deviceId.ToLowerInvariant();
        var connectedDevice = devicesService.GetConnectedDevice(normalizedDeviceId);
        if (connectedDevice is null)
        {
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, $"Connected device \"{normalizedDeviceId}\" not found.");
        }

        var commands = await connectedDevice.GetCommands();
        // AutoMapper converts the device's command list into DeviceCommandDefinitionV1Dto items
        // for the 200 response.
        var commandsDto = mapper.Map<IEnumerable<DeviceCommandDefinitionV1Dto>>(commands);
        return Ok(commandsDto);
    }
}
