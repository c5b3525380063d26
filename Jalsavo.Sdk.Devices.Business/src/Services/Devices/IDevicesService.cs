using System.CodeDom.Compiler;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.Devices;

/// <summary>
/// Defines the contract for managing device discovery and connectivity operations.
/// This service abstracts the core device management functionality, providing methods for
/// scanning, connecting, and disposing devices while handling server-specific concerns in derived implementations.
/// </summary>
[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesService
{
    // *** Common ***

    /// <summary>
    /// Initialize the service by resetting all states and discarding any running operations
    /// </summary>
    Task InitializeService();

    /// <summary>
    /// Shutdown the service by making sure all devices are disposed properly
    /// </summary>
    Task<bool> ShutdownService();

    // *** Available Devices ***

    /// <summary>
    /// Add an available device to the device dictionary
    /// </summary>
    void AddAvailableDevice(string deviceClass, AvailableDevice availableDevice);

    /// <summary>
    /// Retrieves an available device.
    /// </summary>
    AvailableDevice? GetAvailableDevice(string identifier);

    /// <summary>
    /// Remove a scanned available device from the device dictionary
    /// </summary>
    void RemoveAvailableDevice(string identifier);

    /// <summary>
    /// Retrieves the list of all available devices with device information.
    /// </summary>
    List<AvailableDevice> GetAvailableDevices();


    // *** Connected Devices ***

    /// <summary>
    /// Gets a connected device by its identifier.
    /// </summary>
    ConnectedDevice? GetConnectedDevice(string identifier);

    /// <summary>
    /// Removes and deactivates a device from connection registry.
    /// </summary>
    void RemoveConnectedDevice(string identifier);

    /// <summary>
    /// Gets a list of all connected devices.
    /// </summary>
    List<ConnectedDevice> GetConnectedDevices();

    /// <summary>
    /// Registers a device class with the specified class name.
    /// </summary>
    void RegisterDeviceClass<TDevice>(string className) where TDevice : ConnectedDevice;

    /// <summary>
    /// Connect a an available/scanned device.
    /// </summary>
    Task<ConnectedDevice> ConnectDevice(string identifier, IEnumerable<DeviceOperationParameter>? parameters);

    /// <summary>
    /// Disconnect a device, releasing all opened resources.
    /// </summary>
    Task<bool> DisconnectDevice(string identifier);

    // *** Events ***

    /// <summary>
    /// Event raised after a device's resources have been released.
    /// </summary>
    event EventHandler<string?>? DeviceDisconnected;
}
