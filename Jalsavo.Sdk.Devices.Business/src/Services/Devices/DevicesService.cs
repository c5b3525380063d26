/*
 * Keeps two registries of devices keyed by identifier: devices reported as available, which are
 * filled in by the scan service, and devices that are currently connected. Connecting turns an
 * available entry into a live device. The factory creates the device from the entry's class name,
 * copies the identity fields onto it, awaits its Connect, and only then records it and listens for
 * its disconnect. A disconnect can come from DisconnectDevice or from the device's own event. The
 * device's own event also drops the available entry. Both maps are immutable and are swapped
 * whole, so readers always see a complete snapshot.
 */
using AutomaticInterface;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Lifecycle;

#nullable disable

namespace Jalsavo.Sdk.Devices.Business.Services.Devices;

[GenerateAutomaticInterface]
public class DevicesService : IDevicesService
{
    private readonly DevicesFactory _devicesFactory;

    /// <summary>
    /// The lifecycle service is handed to the factory, which passes it into every device it
    /// constructs.
    /// </summary>
    public DevicesService(ILifecycleService lifecycleService)
    {
        _devicesFactory = new DevicesFactory(lifecycleService);

        lifecycleService.Initialize += async (_, _) => await InitializeService();
        lifecycleService.Shutdown += async (_, _) => await ShutdownService();
    }


    public event EventHandler<string> DeviceDisconnected;
    private ImmutableDictionary<string, AvailableDevice> _availableDevices = ImmutableDictionary<string, AvailableDevice>.Empty;
    private ImmutableDictionary<string, ConnectedDevice> _connectedDevices = ImmutableDictionary<string, ConnectedDevice>.Empty;


    public Task InitializeService() => Task.CompletedTask;

    /// <summary>
    /// Only the available list is cleared. Connected devices stay registered and are not
    /// disconnected here.
    /// </summary>
    public Task<bool> ShutdownService()
    {
        _availableDevices = ImmutableDictionary<string, AvailableDevice>.Empty;
        return Task.FromResult(true);
    }


    /// <summary>
    /// Folds the primary serial into SerialNumbers without duplicates. For example, SerialNumber
    /// "A" with SerialNumbers ["B","A"] becomes a list holding A and B once each. UnionWith throws
    /// if SerialNumbers is null. Adding an identifier already present with a different instance
    /// throws ArgumentException.
    /// </summary>
    public void AddAvailableDevice(string deviceClass, AvailableDevice availableDevice)
    {
        HashSet<string> serialNumbers = [availableDevice.SerialNumber];
        serialNumbers.UnionWith(availableDevice.SerialNumbers);
        availableDevice.SerialNumbers = serialNumbers.ToList();

        availableDevice.Discovered = DateTimeOffset.UtcNow;
        ImmutableInterlocked.Update(ref _availableDevices, devices => devices.Add(availableDevice.Identifier, availableDevice));

        RLog.Info("Device {Identifier} ({DeviceClass}, {SerialNumber}) added.", availableDevice.Identifier,
            deviceClass, availableDevice.SerialNumber);
    }

    /// <summary>
    /// Returns null when the identifier is unknown, which ConnectDevice relies on.
    /// </summary>
    public AvailableDevice GetAvailableDevice(string identifier) => _availableDevices.GetValueOrDefault(identifier);

    public void RemoveAvailableDevice(string identifier)
    {
        ImmutableInterlocked.TryRemove(ref _availableDevices, identifier, out _);
        RLog.Info("Device {Identifier} removed from available devices.", identifier);
    }

    public List<AvailableDevice> GetAvailableDevices() => _availableDevices.Values.ToList();


    public ConnectedDevice GetConnectedDevice(string identifier) => _connectedDevices.GetValueOrDefault(identifier);

    /// <summary>
    /// Unlike the private overload, this only drops the map entry. It does not detach the handler,
    /// call DeviceRemoved or raise DeviceDisconnected.
    /// </summary>
    public void RemoveConnectedDevice(string identifier) => ImmutableInterlocked.TryRemove(ref _connectedDevices, identifier, out _);

    public List<ConnectedDevice> GetConnectedDevices() => _connectedDevices.Values.ToList();

    public void RegisterDeviceClass<TDevice>(string className) where TDevice : ConnectedDevice => _devicesFactory.Register<TDevice>(className);


    /// <summary>
    /// The device is stored before its DeviceDisconnected is subscribed.
    /// </summary>
    private void AddConnectedDevice(ConnectedDevice device)
    {
        ImmutableInterlocked.Update(ref _connectedDevices, devices => devices.Add(device.Identifier, device));
        device.DeviceDisconnected += DeviceOnDeviceDisconnected;
    }

    /// <summary>
    /// Unsubscribes first, so a disconnect event raised by the device from here on no longer
    /// reaches this service.
    /// </summary>
    private void RemoveConnectedDevice(ConnectedDevice device)
    {
        device.DeviceDisconnected -= DeviceOnDeviceDisconnected;
        ImmutableInterlocked.TryRemove(ref _connectedDevices, device.Identifier, out _);
        device.DeviceRemoved();

        RLog.Info("Device {Identifier} removed from connected devices.", device.Identifier);
        DeviceDisconnected?.Invoke(this, device.Identifier);
    }

    /// <summary>
    /// An already connected identifier returns the existing device without reconnecting, and
    /// parameters are ignored in that case. If Connect throws, the new device is never recorded.
    /// </summary>
    public async Task<ConnectedDevice> ConnectDevice(string identifier, IEnumerable<DeviceOperationParameter> parameters)
    {
        var connectedDevice = GetConnectedDevice(identifier);
        if (connectedDevice != null)
        {
            return connectedDevice;
        }

        var availableDevice = GetAvailableDevice(identifier);
        if (availableDevice == null)
        {
            throw new DeviceConnectException(
                DeviceSdkErrorCodes.E6UnableToConnectDeviceNotAvailable,
                "Unable to connect device. Device is not available.",
                ExceptionCategory.NotAvailable);
        }

        var device = _devicesFactory.CreateDevice(availableDevice.DeviceClass);
        device.Identifier = identifier;
        device.DeviceClass = availableDevice.DeviceClass;
        device.SerialNumber = availableDevice.SerialNumber;
        // ??= keeps any serial list the device already set itself and fills it from the available
        // entry only when null.
        device.SerialNumbers ??= availableDevice.SerialNumbers;
        device.ConnectTime = DateTimeOffset.UtcNow;

        await device.Connect(parameters);
        AddConnectedDevice(device);

        return device;
    }

    /// <summary>
    /// Disconnect is awaited before the device is removed, so if Disconnect throws, the device
    /// stays in the connected map.
    /// </summary>
    public async Task<bool> DisconnectDevice(string identifier)
    {
        var connectedDevice = GetConnectedDevice(identifier);
        if (connectedDevice == null)
        {
            throw new DeviceDisconnectException(
                DeviceSdkErrorCodes.E10DisconnectCancelledDeviceNotAvailable,
                "Unable to disconnect from device. Device is not available.",
                ExceptionCategory.NotAvailable);
        }

        await connectedDevice.Disconnect();
        RemoveConnectedDevice(connectedDevice);

        return true;
    }


    /// <summary>
    /// Handles a disconnect the device reports by itself. Unknown identifiers are ignored. The
    /// available entry is also removed, so the device must be found by a scan again before it can
    /// reconnect.
    /// </summary>
    private void DeviceOnDeviceDisconnected(object sender, Device device)
    {
        var connectedDevice = GetConnectedDevice(device.Identifier);
        if (connectedDevice == null)
        {
            return;
        }

        RemoveConnectedDevice(connectedDevice);
        RemoveAvailableDevice(device.Identifier);
    }
}
