/*
 * Measurement container formats, with explicit values and display text in Description attributes.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

[PublicAPI]
public enum MeasurementContainerFormats
{
    [Description("RAE binary")]
    RaeBinary = 0,
    [Description("RAE JSON")]
    RaeJson = 1
}
