/*
 * Returns an image read from a connected device as raw bytes. The device id is lowercased and
 * resolved through the devices service, and a not-found error is returned when no device matches.
 * The resolved device, source key and optional exposure time are passed to the commands service.
 * That service returns the bytes together with their content type, and the content type is applied
 * to the response.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Host;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices;

[ApiController]
[ApiVersion("1.0")]
[Tags("Images")]
[Route("v{version:apiVersion}/devices/{deviceId}/images")]
public class ConnectedDevicesImagesV1Controller : ControllerBase
{
    private readonly IDevicesService devicesService;
    private readonly IDevicesCommandsService devicesCommandsService;

    public ConnectedDevicesImagesV1Controller(IDevicesService deviceService, IDevicesCommandsService devicesCommandsService)
    {
        devicesService = deviceService;
        this.devicesCommandsService = devicesCommandsService;
    }

    /// <summary>
    /// sourceKey picks the image source on the device. exposureTimeMilliseconds is not in the route
    /// template, so it binds from the query string and stays null when omitted.
    /// </summary>
    [HttpGet("{sourceKey}")]
    [ProducesBinaryResponseType(StatusCodes.Status200OK, "application/octet-stream", "image/png", "image/bmp")]
    [Log]
    public async Task<ActionResult<byte[]>> GetImage(string deviceId, string sourceKey, double? exposureTimeMilliseconds = null)
    {
        var normalizedDeviceId = deviceId.ToLowerInvariant();
        var connectedDevice = devicesService.GetConnectedDevice(normalizedDeviceId);
        if (connectedDevice is null)
        {
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, $"Connected device \"{normalizedDeviceId}\" not found.");
        }

        var (data, contentType) = await devicesCommandsService.GetImage(connectedDevice, sourceKey, exposureTimeMilliseconds);
        // The content type comes from the commands service, such as image/png, and is set before
        // the bytes are returned.
        Response.ContentType = contentType;
        return Ok(data);
    }
}
