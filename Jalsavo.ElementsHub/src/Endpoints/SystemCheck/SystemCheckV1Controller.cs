/*
 * Exposes versioned system endpoints under v{version}/system. The checks endpoint asks the
 * injected check service for a new run, registers three checks on it, awaits their execution and
 * maps the filled run to a version 1 DTO through AutoMapper. The raise-exception endpoint turns a
 * text argument into either a thrown exception or a returned error result, so that error handling
 * can be exercised on demand.
 */
using System;

using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

using Jalsavo.Sdk.Devices.Business.Errors;

namespace Jalsavo.ElementsHub.Endpoints.SystemCheck
{
    [ApiController]
    [ApiVersion("1.0")]
    [Tags("System")]
    [Route("v{version:apiVersion}/system")]
    public class SystemCheckV1Controller : ControllerBase
    {
        private IMapper _mapper;
        private ISystemCheckService _systemCheckService;

        public SystemCheckV1Controller(ISystemCheckService systemCheckService, IMapper mapper)
        {
            _systemCheckService = systemCheckService;
            _mapper = mapper;
        }

        /// <summary>
        /// Gets the system check.
        /// </summary>
        /// <returns>Returns the information whether everything's are ok with the usb driver.</returns>
        /// <response code="200">Returns information about the system check result.</response>
        [HttpGet("checks", Order = 1)]
        [Log]
        public async Task<IActionResult> GetSystemCheck()
        {
            // The run object is the shared state: every AddCheck call and RunChecks must get this
            // same instance, and mapping comes after the awaited RunChecks so the DTO is built
            // from the run after execution.
            var checkRun = _systemCheckService.SpawnSystemCheckRun();
            // The options argument is skipped by using a named argument for the display name, so
            // this check gets the parameter's default.
            _systemCheckService.AddCheck(checkRun, typeof(UsbControllerVersion3AvailableCheck),localizedName: "USB Controller Version 3");
            _systemCheckService.AddCheck(checkRun, typeof(MinimumMemoryCheck), new SystemCheckOptions { Options = { { "minimum", "8" } } }, "Minimum Memory");
            // Of the three checks, only this one sets ErrorIsWarning; like the minimum memory
            // check, it passes its limit as a string in the Options dictionary.
            _systemCheckService.AddCheck(checkRun, typeof(FreeMemoryCheck), new SystemCheckOptions { ErrorIsWarning = true, Options = { { "minimum", "2" } } }, "Free Memory");
            await _systemCheckService.RunChecks(checkRun);
            var result = _mapper.Map<SystemCheckRunDtoV1>(checkRun);
            return Ok(result);
        }

        /// <summary>
        /// Raise a device exception
        /// </summary>
        /// <returns>Returns device exception information for testing.</returns>
        /// <response code="400">If an error applies</response>
        /// <response code="404">If the device does not exist</response>
        /// <response code="424">If a device error applies</response>
        /// <response code="500">If an unhandled error occurs</response>
        [HttpPost("errors/raise-exception", Order = 90)]
        [ProducesResponseType(typeof(ErrorInfo), 400)]
        [ProducesResponseType(typeof(ErrorInfo), 404)]
        [ProducesResponseType(typeof(ErrorInfo), 424)]
        [ProducesResponseType(typeof(ErrorInfo), 500)]
        [Log]
        public ActionResult RaiseDeviceException(string errorType)
        {
            // The null-conditional call turns a missing errorType into null, which reaches the
            // default case; lowering the text makes matching case-insensitive, so "NotFound"
            // reaches the notfound case.
            switch (errorType?.ToLowerInvariant())
            {
                case "device":
                    // This case throws instead of returning, so the response comes from whatever
                    // handles exceptions outside this action, carrying
                    // ExceptionCategory.DependencyNotMet.
                    throw new DeviceConnectException(ErrorCodes.E31DemoError, "This is a device test exception to test the error handling.", ExceptionCategory.DependencyNotMet);

                case "unhandled":
                    throw new ApplicationException("This is a test exception to test the error handling.");

                // Unlike the two thrown cases, this one is returned as a result object.
                case "notfound":
                    return new ApiNotFound(ErrorCodes.E31DemoError, "This is a test exception to test the error handling.");
                default:
                    return new ApiBadRequest(ErrorCodes.E31DemoError, "No error type specified, please specify one of the following: device, unhandled, notFound.");
            }
        }
    }
}
