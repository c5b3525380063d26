/*
 * Discovers a single Aesthetix device by starting the shared Aesthetix kernel and briefly waiting
 * for the hardware to report in. A start first drops any previously found device and raises
 * ClearDeviceList. It then sets a static scanning flag and restarts the kernel using directories
 * from the lifecycle's service settings. It returns as soon as the kernel is up, while a
 * background task polls for up to five seconds. That task marks the scan stopped and, if the
 * hardware is loaded with an accepted serial number, publishes the device through DeviceFound. The
 * scanning flag and the found device are static, so every scanner instance shares them and only
 * one scan can be in progress at a time.
 */
using Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business
{
    /// <summary>
    /// Enables devices scanning of the supported devices.
    /// </summary>
    public class AesthetixDeviceScanner : DeviceScanner
    {
        private readonly ILifecycle _lifecycle;

        /// <summary>
        /// Static so the guard in StartScanProcess also rejects a scan started from another scanner
        /// instance while one is running.
        /// </summary>
        private static bool _isScanning;
        /// <summary>
        /// The device last reported through DeviceFound, kept so that a later scan can raise
        /// DeviceLost for its identifier before clearing the list.
        /// </summary>
        private static AvailableDevice? _availableDevice;

        private DeviceScanStatus _status;

        /// <inheritdoc/>
        public override event EventHandler<AvailableDevice>? DeviceFound;
        /// <inheritdoc/>
        public override event EventHandler<string>? DeviceLost;
        /// <inheritdoc/>
        public override event EventHandler? ClearDeviceList;
        /// <inheritdoc/>
        public override event EventHandler<DeviceScanStatus>? StatusChanged;
        /// <inheritdoc/>
        public override event EventHandler? ScanTerminated;

        /// <summary>
        /// Initializes a new instance of <see cref="AesthetixDeviceScanner"/>.
        /// </summary>
        public AesthetixDeviceScanner(ILifecycle lifecycle)
        {
            _lifecycle = lifecycle;
            // Passes the lifecycle to the kernel communications class at construction time, before
            // any scan starts the kernel.
            AesthetixKernelCommunications.Lifecycle = lifecycle;
        }

        private void UpdateStatus(DeviceScanStatus status)
        {
            _status = status;
            StatusChanged?.Invoke(this, status);
        }

        /// <inheritdoc/>
        protected override async Task<bool> StartScanProcess()
        {
            // ScanTerminated is raised before the throw so listeners learn that this start request
            // ended.
            if (_isScanning == true)
            {
                ScanTerminated?.Invoke(this, EventArgs.Empty);
                throw new DeviceScanException(AesthetixErrorCodes.E13UnableToStartMultipleKernelScans, 
                    "Multiple instances of Aesthetix scans are not allowed.", ExceptionCategory.TechnicalIssue);
            }

            if (_availableDevice != null)
            {
                DeviceLost?.Invoke(this, _availableDevice.Identifier);
                _availableDevice = null;
            }

            ClearDeviceList?.Invoke(this, EventArgs.Empty);

            _isScanning = true;

            try
            {
                // True as soon as the kernel has started; the wait for hardware continues in the
                // background after this returns and clears the flag itself.
                return await StartScanImplementation();
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Unable to start the device scan.");
                // Clears the flag so that a failed start does not block every later scan; the bare
                // throw keeps the original exception.
                _isScanning = false;
                throw;
            }
        }

        /// <inheritdoc/>
        protected override async Task<bool> StopScanProcess()
        {
            try
            {
                return await StopScanImplementation();
            }
            catch(Exception ex)
            {
                throw new DeviceScanException(AesthetixErrorCodes.E14ErrorWhileStoppingTheScan,
                    "Unable to stop the device scan properly.", ex, ExceptionCategory.TechnicalIssue);
            }
            finally
            {
                // Runs even when stopping fails and the error is wrapped in a DeviceScanException,
                // so the flag is cleared and ScanTerminated always fires.
                _isScanning = false;

                ScanTerminated?.Invoke(this, EventArgs.Empty);
            }
        }
        
        private async Task<bool> StartScanImplementation()
        {
            UpdateStatus(DeviceScanStatus.Starting);

            var kernel = AesthetixKernelCommunications.Instance;
            // A kernel that is still running is stopped first, so StartKernel always begins from a
            // closed kernel.
            if (kernel != null && !kernel.KernelClosed)
            {
                await AesthetixKernelCommunications.Instance.StopKernel();
            }

            if (_availableDevice != null)
            {
                DeviceLost?.Invoke(this, _availableDevice.Identifier);
            }

            UpdateStatus(DeviceScanStatus.Scanning);

            RLog.Info("Aesthetix Kernel start-up...");
            
            var logDirectory = _lifecycle.ServiceSettings.GetLogDirectoryForDevice("aesthetix");
            var dataDirectory = _lifecycle.ServiceSettings.GetDataDirectoryForDevice("aesthetix");

            await AesthetixKernelCommunications.Instance.StartKernel(
                _lifecycle.ServiceSettings.ApplicationDirectory,
                dataDirectory,
                logDirectory);

            // Polling runs on the thread pool without being awaited, so the start call returns
            // true without waiting for the hardware.
            AsyncHelper.RunAndForget(Task.Run(WaitForDevice));

            return true;
        }

        private async Task<bool> WaitForDevice()
        {
            // Checks the flag repeatedly until it is true or 5000 ms have passed, then continues
            // either way.
            SpinWait.SpinUntil(() => AesthetixKernelCommunications.Instance.IsHardwareConnectedAndLoaded, 5000);

            // Reports Stopped and clears the scanning flag whatever the outcome, so a new scan can
            // begin right after the wait.
            await StopScanImplementation();

            // No device is published if the hardware never loaded or reports the serial
            // "AEX8000000"; a null serial passes this check and falls back to that value below.
            if (AesthetixKernelCommunications.Instance.IsHardwareConnectedAndLoaded == false
                || AesthetixKernelCommunications.Instance.SerialNumber == "AEX8000000")
            {
                return false;
            }
            
            _availableDevice = new AvailableDevice()
            {
                Discovered = DateTime.UtcNow,
                DeviceClass = ScanFilter.DeviceClass,
                SerialNumber = AesthetixKernelCommunications.Instance.SerialNumber ?? "AEX8000000",
                SerialNumbers = Array.Empty<string>(),
                HardwareVersion = null,
                FirmwareVersion = AesthetixKernelCommunications.Instance.AesthetixDeviceSettings?.FirmwareVersion,
                SoftwareVersion = AesthetixKernelCommunications.Instance.AesthetixDeviceSettings?.SoftwareVersion
            };
            // Set after the initializer because the array must hold the serial number already
            // stored on the new object.
            _availableDevice.SerialNumbers = [_availableDevice.SerialNumber];
                      
            DeviceFound?.Invoke(this, _availableDevice);

            return true;
        }

        /// <summary>
        /// Only raises the two status events and clears the flag; it does not close the kernel.
        /// </summary>
        private Task<bool> StopScanImplementation()
        {
            UpdateStatus(DeviceScanStatus.StoppingScan);

            UpdateStatus(DeviceScanStatus.Stopped);

            _isScanning = false;

            return Task.FromResult(true);
        }
    }
}
