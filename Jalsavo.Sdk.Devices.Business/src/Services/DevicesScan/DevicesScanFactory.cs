/*
 * Maps class-name strings to scanner types and builds them by reflection. Each scanner receives
 * the lifecycle object given at construction, so registered types need a public constructor taking
 * that single argument.
 */
#nullable disable
using System;
using System.Collections.Immutable;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

public class DevicesScanFactory
{
    private readonly ILifecycle _lifecycle;
    private ImmutableDictionary<string, Type> _scannerTypes;

    public DevicesScanFactory(ILifecycle lifecycle)
    {
        _lifecycle = lifecycle;

        _scannerTypes = ImmutableDictionary<string, Type>.Empty;
    }

    /// <summary>
    /// ImmutableDictionary.Add throws ArgumentException when the name already maps to a different
    /// type.
    /// </summary>
    public void Register<TScanner>(string className) where TScanner : IDeviceScanner => _scannerTypes = _scannerTypes.Add(className, typeof(TScanner));

    public IDeviceScanner CreateScanner(string className)
    {
        if (_scannerTypes.TryGetValue(className, out var type))
        {
            return (IDeviceScanner)Activator.CreateInstance(type, _lifecycle);
        }

        // The message includes the requested class name. The error is raised as a
        // DeviceConnectException even though it concerns scanners.
        throw new DeviceConnectException(
            DeviceSdkErrorCodes.E12UnableToCreateDeviceScannerClassNotRegistered,
            $"Unable to create device scanner. Scanner for device class \"{className}\" is not registered.",
            ExceptionCategory.NotAvailable);
    }
}
