/*
 * A static service locator over one IServiceProvider. Initialize stores the provider in a single
 * shared instance, and each Resolve method reads from it, so Initialize must run before any
 * resolve call. Calling Initialize again replaces the provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Services.Ioc;

public class Ioc
{
    private static Ioc _instance = null!;

    private IServiceProvider _serviceProvider = null!;

    private Ioc()
    {
    }

    public static void Initialize(IServiceProvider serviceProvider)
    {
        _instance = new Ioc { _serviceProvider = serviceProvider };
    }

    public static TInterface Resolve<TInterface>() where TInterface : class
    {
        // Throws when the service is not registered.
        return _instance._serviceProvider.GetRequiredService<TInterface>();
    }

    public static TInterface? TryResolve<TInterface>() where TInterface : class
    {
        // Returns null when the service is unregistered; an error during resolution is logged and
        // also yields null.
        try
        {
            return _instance._serviceProvider.GetService<TInterface>();
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Unable to try-get service.");
            return default;
        }
    }

    public static object? Resolve(Type type)
    {
        if (type == null) throw new ArgumentNullException(nameof(type));

        // Unlike the generic Resolve, this returns null for an unregistered type instead of
        // throwing.
        return _instance._serviceProvider.GetService(type);
    }
}
