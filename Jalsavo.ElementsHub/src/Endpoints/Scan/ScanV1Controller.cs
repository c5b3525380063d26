/*
 * Exposes device scans over HTTP by passing each request to the scan service and using AutoMapper
 * to map its entities to and from V1 DTOs. The read actions list all active scans, fetch one scan
 * by id, or fetch a single property of a scan found by reflection. The write actions start a scan
 * from a mapped request or stop an existing one. Each lookup by id returns an API not-found result
 * with the scan-not-found error code when the service returns null, before any mapping or further
 * service call.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.Scan.Satellite;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Endpoints.Scan
{
    [ApiController]
    [ApiVersion("1.0")]
    [Tags("Scans")]
    [Route("v{version:apiVersion}/device-scans")]
    public class ScanV1Controller : ControllerBase
    {
        private readonly IDevicesScanService _deviceScanService;
        private readonly IMapper _mapper;

        public ScanV1Controller(IDevicesScanService deviceScanService, IMapper mapper)
        {
            _deviceScanService = deviceScanService;
            _mapper = mapper;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<ActiveDeviceScanV1Dto>), 200, "application/json")]
        [Log]
        [ErrorResponse]
        public ActionResult<IEnumerable<ActiveDeviceScanV1Dto>> GetScans()
        {
            List<ActiveDeviceScan> scans = _deviceScanService.GetActiveScans();
            // The whole list is mapped in one call, so an empty service list gives an empty JSON
            // array.
            IEnumerable<ActiveDeviceScanV1Dto> result = _mapper.Map<IEnumerable<ActiveDeviceScanV1Dto>>(scans);
            return Ok(result);
        }

        [HttpGet("{scanId}")]
        [ProducesResponseType(typeof(ActiveDeviceScanV1Dto), 200, "application/json")]
        [Log]
        [ErrorResponse]
        public ActionResult<ActiveDeviceScanV1Dto> GetScan(string scanId)
        {
            ActiveDeviceScan scan = _deviceScanService.GetScan(scanId);
            if (scan == null)
            {
                return new ApiNotFound(ErrorCodes.E1DeviceScanNotFound, "Device scan \"" + scanId + "\" not found.");
            }

            ActiveDeviceScanV1Dto result = _mapper.Map<ActiveDeviceScanV1Dto>(scan);
            return Ok(result);
        }

        [HttpGet("{scanId}/{propertyName}")]
        [ProducesResponseType(typeof(object), 200, "application/json")]
        [Log]
        [ErrorResponse]
        public ActionResult<object> GetScanProperty(string scanId, string propertyName)
        {
            ActiveDeviceScan scan = _deviceScanService.GetScan(scanId);
            if (scan == null)
            {
                return new ApiNotFound(ErrorCodes.E1DeviceScanNotFound, "Device scan \"" + scanId + "\" not found.");
            }

            // The property is looked up on the runtime type of the service entity, not the DTO,
            // and names match regardless of case, so "status" and "Status" find the same property.
            PropertyInfo property = PropertyHelpers.GetPropertyCaseInsensitive(scan.GetType(), propertyName);
            if (property == null)
            {
                return new ApiNotFound(ErrorCodes.E2DeviceScanPropertyNotFound,
                    $"Device scan property \"{propertyName}\" for scan \"{scanId}\" not found.");
            }

            // The raw value is returned without mapping, which is why the declared response type
            // is object.
            object value = property.GetValue(scan);
            return Ok(value);
        }

        [HttpPost]
        [ProducesResponseType(typeof(ActiveDeviceScanV1Dto), 200, "application/json")]
        [Log]
        [ErrorResponse]
        public async Task<ActionResult<ActiveDeviceScanV1Dto>> StartScan(StartScanRequestV1Dto request)
        {
            // The V1 request shape is translated into the service's own request type before the
            // call.
            StartScanRequest startRequest = _mapper.Map<StartScanRequest>(request);
            ActiveDeviceScan scan = await _deviceScanService.StartScan(startRequest);
            ActiveDeviceScanV1Dto result = _mapper.Map<ActiveDeviceScanV1Dto>(scan);
            return Ok(result);
        }

        [HttpDelete("{scanId}")]
        [ProducesResponseType(typeof(ActiveDeviceScanV1Dto), 200, "application/json")]
        [Log]
        [ErrorResponse]
        public async Task<ActionResult<ActiveDeviceScanV1Dto>> StopScan(string scanId)
        {
            // Existence is checked first so that an unknown id gives a not-found result instead of
            // reaching StopScan.
            ActiveDeviceScan scan = _deviceScanService.GetScan(scanId);
            if (scan == null)
            {
                return new ApiNotFound(ErrorCodes.E1DeviceScanNotFound, "Device scan \"" + scanId + "\" not found.");
            }

            // The scan returned by StopScan replaces the one looked up, so the response shows the
            // state after stopping.
            scan = await _deviceScanService.StopScan(scanId);
            ActiveDeviceScanV1Dto result = _mapper.Map<ActiveDeviceScanV1Dto>(scan);
            return Ok(result);
        }
    }
}
