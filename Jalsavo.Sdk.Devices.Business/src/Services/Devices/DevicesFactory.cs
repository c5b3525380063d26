/*
 * Maps class-name strings to device types and builds instances by reflection. Each new device
 * receives the lifecycle object given at construction, so every registered type needs a public
 * constructor taking that one argument. If it has none, Activator.CreateInstance throws.
 */
#nullable disable
using System;
using System.Collections.Immutable;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;

namespace Jalsavo.Sdk.Devices.Business.Services.Devices;

public class DevicesFactory
{
    private readonly ILifecycle _lifecycle;
    private ImmutableDictionary<string, Type> _deviceTypes;

    public DevicesFactory(ILifecycle lifecycle)
    {
        _lifecycle = lifecycle;

        _deviceTypes = ImmutableDictionary<string, Type>.Empty;
    }

    /// <summary>
    /// ImmutableDictionary.Add throws ArgumentException if the name is already registered with a
    /// different type. Registering the same name with the same type leaves the map unchanged.
    /// </summary>
    public void Register<TDevice>(string className) where TDevice : ConnectedDevice => _deviceTypes = _deviceTypes.Add(className, typeof(TDevice));


    /// <summary>
    /// An unknown name is reported as a DeviceConnectException with category NotAvailable rather
    /// than a null result.
    /// </summary>
    public ConnectedDevice CreateDevice(string className)
    {
        if (_deviceTypes.TryGetValue(className, out var type))
        {
            return (ConnectedDevice)Activator.CreateInstance(type, _lifecycle);
        }

        throw new DeviceConnectException(
            DeviceSdkErrorCodes.E7UnableToCreateDeviceClassNotRegistered,
            "Unable to create device. Device class is not registered.",
            ExceptionCategory.NotAvailable);
    }
}
