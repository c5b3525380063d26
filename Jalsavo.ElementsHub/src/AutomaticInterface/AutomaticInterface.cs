using System;

namespace AutomaticInterface;

/// <summary>
/// Automatic interface generator attribute
/// Expose all non private methods and property into interface
///
/// Note that custom types should be loadable from a custom or dependencies context
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class GenerateAutomaticInterfaceAttribute : Attribute
{
    /// <summary>
    /// The arguments are never stored, so the attribute carries no runtime state.
    /// </summary>
    internal GenerateAutomaticInterfaceAttribute(string namespaceName = "", string interfaceName = "", bool asInternal = false)
    {
    }
}

/// <summary>
/// Marks members to leave out of the generated interface.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
internal sealed class IgnoreAutomaticInterfaceAttribute : Attribute
{
    internal IgnoreAutomaticInterfaceAttribute()
    {
    }
}
