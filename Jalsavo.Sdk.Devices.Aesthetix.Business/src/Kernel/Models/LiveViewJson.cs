namespace Jalsavo.Sdk.Devices.Aesthetix.Kernel.Models;

/// <summary>
/// The live view settings sent to the kernel as BSON in a PHASE_SHIFT_REQUEST / PARAMETERS packet: which camera runs
/// and whether its auto exposure is on.
/// </summary>
public class LiveViewJson
{
    /// <summary>Whether the Aspec camera runs.</summary>
    public bool IsAspecCameraRunning { get; set; }

    /// <summary>Whether the Spec camera runs.</summary>
    public bool IsSpecCameraRunning { get; set; }

    /// <summary>Whether the Aspec camera's auto exposure is enabled.</summary>
    public bool IsAspecAutoExposureEnabled { get; set; }

    /// <summary>Whether the Spec camera's auto exposure is enabled.</summary>
    public bool IsSpecAutoExposureEnabled { get; set; }
}
