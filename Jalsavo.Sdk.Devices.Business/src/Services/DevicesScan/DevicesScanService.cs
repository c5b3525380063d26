/*
 * Runs device scans, one scanner per scan, and forwards their findings to the devices service.
 * StartScan builds a scanner from the requested device class and subscribes to its events. It
 * records an ActiveDeviceScan keyed by the scan's Identifier, then asks the scanner to start with
 * that identifier and the filter. Scanner events are matched back to their scan through the
 * scanner's ScanIdentifier. Found devices become available devices in IDevicesService, and lost or
 * cleared ones are removed there. Shutdown stops every active scan and empties the registry.
 */
using AutomaticInterface;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Lifecycle;

#nullable disable

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

[GenerateAutomaticInterface]
public class DevicesScanService : IDevicesScanService
{
    private readonly DevicesScanFactory _devicesScanFactory;
    private readonly IDevicesService _deviceService;

    private ImmutableDictionary<string, ActiveDeviceScan> _activeScans = ImmutableDictionary<string, ActiveDeviceScan>.Empty;

    public DevicesScanService(ILifecycleService lifecycleService, IDevicesService deviceService)
    {
        _deviceService = deviceService;
        _devicesScanFactory = new DevicesScanFactory(lifecycleService);

        lifecycleService.Initialize += async (_, _) => await InitializeService();
        lifecycleService.Shutdown += async (_, _) => await ShutdownService();
    }

    public Task InitializeService() => Task.CompletedTask;

    /// <summary>
    /// Iterates a list copy, so removals made by StopScan do not disturb the loop. Each failure is
    /// logged and the next scan is still stopped. The registry is emptied afterwards whatever
    /// happened.
    /// </summary>
    public async Task<bool> ShutdownService()
    {
        var activeScans = GetActiveScans();
        foreach (var activeScan in activeScans)
        {
            try
            {
                await StopScan(activeScan.Identifier);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Unable to stop scan.");
            }
        }

        _activeScans = ImmutableDictionary<string, ActiveDeviceScan>.Empty;

        return true;
    }


    public void RegisterDeviceScanner<TScanner>(string className) where TScanner : IDeviceScanner => _devicesScanFactory.Register<TScanner>(className);

    /// <summary>
    /// Handlers are attached before the scan is stored, and the scan is stored before the scanner
    /// starts. Events raised during StartScan can therefore find their scan. An event raised
    /// between these two steps finds no scan and is dropped.
    /// </summary>
    public async Task<ActiveDeviceScan> StartScan(StartScanRequest request)
    {
        var scanner = _devicesScanFactory.CreateScanner(request.DeviceClass);
        RegisterScannerEvents(scanner);

        var newScan = new ActiveDeviceScan
        {
            ScanFilter = new ScanFilter
            {
                DeviceClass = request.DeviceClass,
                SerialNumberFilter = request.SerialNumberFilter,
                IpAddressFilter = request.IpAddressFilter
            },
            Status = DeviceScanStatus.Idle,
            DeviceScanner = scanner
        };

        _activeScans = _activeScans.Add(newScan.Identifier, newScan);

        RLog.Info("Scan {ScanIdentifier} started.", newScan.Identifier);

        bool started;
        try
        {
            started = await scanner.StartScan(newScan.Identifier, newScan.ScanFilter);
        }
        catch (Exception)
        {
            // On an exception the handlers and the registry entry are rolled back before
            // rethrowing.
            UnregisterScannerEvents(scanner);
            _activeScans = _activeScans.Remove(newScan.Identifier);
            throw;
        }

        // When the scanner reports false, the scan is still returned but is no longer registered,
        // with Status left at Idle.
        if (!started)
        {
            UnregisterScannerEvents(scanner);
            _activeScans = _activeScans.Remove(newScan.Identifier);
        }

        return newScan;
    }

    private void RegisterScannerEvents(IDeviceScanner scanner)
    {
        scanner.StatusChanged += ScannerStatusChanged;
        scanner.DeviceFound += ScannerDeviceFound;
        scanner.DeviceLost += ScannerDeviceLost;
        scanner.ClearDeviceList += ScannerClearDeviceList;
        scanner.ScanTerminated += ScannerScanTerminated;
    }

    private void UnregisterScannerEvents(IDeviceScanner scanner)
    {
        scanner.StatusChanged -= ScannerStatusChanged;
        scanner.DeviceFound -= ScannerDeviceFound;
        scanner.DeviceLost -= ScannerDeviceLost;
        scanner.ClearDeviceList -= ScannerClearDeviceList;
        scanner.ScanTerminated -= ScannerScanTerminated;
    }

    /// <summary>
    /// Returns null for an unknown identifier. The ContainsKey check covers a ScanTerminated event
    /// that removed the scan while StopScan was awaited. If StopScan throws, the handlers are still
    /// detached by the finally block, but the entry remains.
    /// </summary>
    public async Task<ActiveDeviceScan> StopScan(string identifier)
    {
        var scan = _activeScans.GetValueOrDefault(identifier);
        if (scan == null)
        {
            return null;
        }

        try
        {
            await scan.DeviceScanner.StopScan();
            if (_activeScans.ContainsKey(scan.Identifier))
            {
                _activeScans = _activeScans.Remove(scan.Identifier);
                RLog.Info("Scan {ScanIdentifier} stopped and removed.", scan.Identifier);
            }

            return scan;
        }
        finally
        {
            UnregisterScannerEvents(scan.DeviceScanner);
        }
    }

    /// <summary>
    /// A sender that is not an IDeviceScanner, or a scanner without a registered scan, is ignored.
    /// </summary>
    private void ScannerDeviceFound(object sender, AvailableDevice availableDevice)
    {
        var scan = GetScanFromScanner(sender as IDeviceScanner);
        if (scan != null)
        {
            AddFoundDevice(scan.Identifier, availableDevice);
        }
    }

    private void ScannerDeviceLost(object sender, string identifier)
    {
        var scan = GetScanFromScanner(sender as IDeviceScanner);
        if (scan != null)
        {
            RemoveFoundDevice(scan.Identifier, identifier);
        }
    }

    /// <summary>
    /// Clears the found lists of every active scan, not only the sender's. It then removes every
    /// available device from the devices service, regardless of device class.
    /// </summary>
    private void ScannerClearDeviceList(object sender, EventArgs e)
    {
        RLog.Info("Clearing available device list.");

        foreach (var (_, scan) in _activeScans)
        {
            foreach (var identifier in scan.FoundDevices)
            {
                RemoveFoundDevice(scan.Identifier, identifier);
            }
        }

        foreach (var device in _deviceService.GetAvailableDevices())
        {
            _deviceService.RemoveAvailableDevice(device.Identifier);
        }
    }

    /// <summary>
    /// Updates the stored record in place, whereas ChangeStatus swaps in a copy.
    /// </summary>
    private void ScannerStatusChanged(object sender, DeviceScanStatus status)
    {
        var scan = GetScanFromScanner(sender as IDeviceScanner);
        if (scan != null)
        {
            scan.Status = status;
        }
    }

    /// <summary>
    /// Only the registry entry is removed, and the handlers stay attached. Later events from this
    /// scanner find no scan and are ignored.
    /// </summary>
    private void ScannerScanTerminated(object sender, EventArgs e)
    {
        var scan = GetScanFromScanner(sender as IDeviceScanner);
        if (scan != null)
        {
            _activeScans = _activeScans.Remove(scan.Identifier);
            RLog.Info("Scan {ScanIdentifier} removed.", scan.Identifier);
        }
    }

    private ActiveDeviceScan GetScanFromScanner(IDeviceScanner scanner) => scanner != null ? _activeScans.GetValueOrDefault(scanner.ScanIdentifier) : null;

    public ActiveDeviceScan GetScan(string identifier) => _activeScans.GetValueOrDefault(identifier);

    public System.Collections.Generic.List<ActiveDeviceScan> GetActiveScans() => _activeScans.Values.ToList();

    /// <summary>
    /// Returns false for an unknown scan. Because the record is copied with `with`, a scan object
    /// returned earlier by GetScan keeps its old status.
    /// </summary>
    public bool ChangeStatus(string identifier, DeviceScanStatus status)
    {
        var scan = _activeScans.GetValueOrDefault(identifier);
        if (scan == null)
        {
            return false;
        }

        var updatedScan = scan with { };
        updatedScan.Status = status;
        _activeScans = _activeScans.SetItem(identifier, updatedScan);

        return true;
    }

    /// <summary>
    /// Returns false when the scan is unknown. Otherwise it records the serial number on a copied
    /// scan. It then registers the device under the scan's device class. If that registration
    /// throws for a duplicate identifier, the scan has already been updated.
    /// </summary>
    public bool AddFoundDevice(string scanIdentifier, AvailableDevice availableDevice)
    {
        var scan = _activeScans.GetValueOrDefault(scanIdentifier);
        if (scan == null)
        {
            return false;
        }

        RLog.Info("Found device {Identifier} ({DeviceClass}, {SerialNumber}).",
            availableDevice.Identifier, availableDevice.DeviceClass, availableDevice.SerialNumber);

        var updatedScan = scan with { FoundDevices = scan.FoundDevices.Add(availableDevice.SerialNumber) };
        _activeScans = _activeScans.SetItem(scanIdentifier, updatedScan);

        _deviceService.AddAvailableDevice(scan.ScanFilter.DeviceClass, availableDevice);

        return true;
    }

    /// <summary>
    /// Delegates removal to the devices service. The result is true in every case.
    /// </summary>
    public bool RemoveFoundDevice(string scanIdentifier, string identifier)
    {
        _deviceService.RemoveAvailableDevice(identifier);
        return true;
    }
}
