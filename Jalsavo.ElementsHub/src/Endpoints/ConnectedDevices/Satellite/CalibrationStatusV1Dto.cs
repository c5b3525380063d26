/*
 * Calibration states sent to clients, with display text in Description attributes.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

[PublicAPI]
public enum CalibrationStatusV1Dto
{
    /// <summary>
    /// Values are implicit, 0 to 3 in declaration order, so reordering members changes what is
    /// sent.
    /// </summary>
    [Description("Not calibrated")] NotCalibrated,
    [Description("Calibration valid")] CalibrationValid,
    [Description("Calibration recommended")] CalibrationRecommended,
    [Description("Calibration overdue")] CalibrationOverdue
}
