using System.ComponentModel;
using EnumExtensions;
using JetBrains.Annotations;
using Jalsavo.ElementsHub.Endpoints.ExtensionMethods;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

[PublicAPI]
public enum MeasurementContainerFormats
{
    /// <summary>
    /// Explicit values fix the numeric mapping; Description holds the display text.
    /// </summary>
    [Description("RAE binary")]
    RaeBinary = 0,
    [Description("RAE JSON")]
    RaeJson = 1
}
