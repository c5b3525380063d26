using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.AvailableDevices.Satellite;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;

namespace Jalsavo.ElementsHub.Endpoints.AvailableDevices
{
    [ApiController]
    [ApiVersion("1.0")]
    [Tags("AvailableDevices")]
    [Route("v{version:apiVersion}/available-devices")]
    public class AvailableDevicesV1Controller : ControllerBase
    {
        private readonly IDevicesService mDevicesService;
        private readonly IMapper mMapper;

        /// <summary>
        /// Both dependencies come from dependency injection, and the controller keeps no state of
        /// its own between requests.
        /// </summary>
        public AvailableDevicesV1Controller(IDevicesService deviceService, IMapper mapper)
        {
            this.mDevicesService = deviceService;
            this.mMapper = mapper;
        }

        /// <summary>
        /// Gets all discovered devices ready to connect.
        /// </summary>
        /// <response code="200">
        /// A list of available devices. Note that this list can be empty.
        /// </response>
        /// <returns>A list of available devices.</returns>
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<AvailableDeviceV1Dto>), 200, "application/json")]
        [Log]
        public IEnumerable<AvailableDeviceV1Dto> GetAvailableDevices()
        {
            // An empty discovery result still maps to an empty JSON array with status 200, never
            // 404.
            var availableDevices = mDevicesService.GetAvailableDevices();

            return mMapper.Map<IEnumerable<AvailableDeviceV1Dto>>(availableDevices);
        }

        /// <summary>
        /// Gets a specific available device.
        /// </summary>
        /// <param name="deviceId">
        /// The identifier of the device.
        /// </param>
        /// <response code="200">
        /// The device.
        /// </response>
        /// <response code="404">
        /// The requested device was not found.
        /// </response>
        /// <returns>An action result of the requested device or 404 error.</returns>
        [HttpGet("{deviceId}")]
        [ProducesResponseType(typeof(AvailableDeviceV1Dto), 200, "application/json")]
        [Log]
        public ActionResult<AvailableDeviceV1Dto> GetAvailableDevice([FromRoute] string deviceId)
        {
            // Ids are lowercased before lookup, so any casing of the same id finds the device, and
            // the 404 text shows the lowercased form.
            string realDeviceId = deviceId.ToLowerInvariant();
            var availableDevice = mDevicesService.GetAvailableDevice(realDeviceId);

            if (availableDevice == null)
                return new ApiNotFound(ErrorCodes.E3AvailableDeviceNotFound, $"Available device \"{realDeviceId}\" not found.");
            else
            {
                var response = mMapper.Map<AvailableDeviceV1Dto>(availableDevice);
                return Ok(response);
            }
        }

        /// <summary>
        /// Gets the value of a property of a specific available device.
        /// </summary>
        /// <param name="deviceId">
        /// The identifier of the device.
        /// </param>
        /// <param name="propertyName">
        ///  The name of the property.
        /// </param>
        /// <response code="200">
        /// The property value.
        /// </response>
        /// <response code="404">
        /// The requested device or property was not found.
        /// </response>
        /// <returns>An action result of the requested property value or 404 error.</returns>
        [HttpGet("{deviceId}/{propertyName}")]
        [ProducesResponseType(typeof(object), 200, "application/json")]
        [Log]
        public ActionResult<object> GetDeviceProperty([FromRoute] string deviceId, [FromRoute] string propertyName)
        {
            // Same lowercasing as the single-device lookup. The device must be found before any
            // property name is checked.
            string realDeviceId = deviceId.ToLowerInvariant();
            var availableDevice = mDevicesService.GetAvailableDevice(realDeviceId);

            if (availableDevice == null)
                return new ApiNotFound(ErrorCodes.E3AvailableDeviceNotFound, $"Available device \"{realDeviceId}\" not found.");
            else
            {
                // Looks up the property on the runtime type, so properties declared only on a
                // subtype of the returned device can be read too. Name matching ignores case.
                var property = availableDevice.GetType().GetPropertyCaseInsensitive(propertyName);
                if (property == null)
                    return new ApiNotFound(ErrorCodes.E4DevicePropertyNotFound, $"Device property \"{propertyName}\" for device \"{realDeviceId}\" not found.");
                else
                {
                    // The raw value is returned unmapped. A null value goes out as 204 No Content
                    // under the default output formatters.
                    var value = property.GetValue(availableDevice);
                    return Ok(value);
                }
            }
        }
    }
}
