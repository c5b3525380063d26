/*
 * Declares two marker attributes with no members of their own: one for classes, taking optional
 * namespace, interface-name and visibility arguments, and one for methods, properties and events.
 */
#nullable disable
using System;

namespace AutomaticInterface;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class GenerateAutomaticInterfaceAttribute(
    string namespaceName = "",
    string interfaceName = "",
    bool asInternal = false) : Attribute;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
internal sealed class IgnoreAutomaticInterfaceAttribute : Attribute;
