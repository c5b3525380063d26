/*
 * Queries WMI for Win32_USBController instances and passes when any controller's description
 * suggests a USB 3 host controller. Each controller with a non-empty description adds one line. A
 * ManagementException adds an error line instead and leaves the check unpassed, and the status
 * then follows ErrorIsWarning.
 */
using System.Management;
using System.Text;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

public class UsbControllerVersion3AvailableCheck : BaseSystemCheck
{
    public override string Name => "UsbControllerVersion3AvailableCheck";

    public override Task<bool> Initialize()
    {
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string)> Run()
    {
        var details = new StringBuilder();
        // Stays false when no controllers are returned, when every description is empty, or when
        // the query throws, so all three end as Warning or Failed.
        var available = false;

        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBController");
            using var controllers = searcher.Get();
            foreach (var controller in controllers)
            {
                // The property value is kept only if it is a string; any other value becomes null,
                // and the controller is skipped.
                var description = controller["Description"] as string;

                if (!string.IsNullOrEmpty(description))
                {
                    // Matches on description text only; any one matching controller passes the
                    // whole check.
                    var isUsb3 = description.Contains("xHCI", StringComparison.OrdinalIgnoreCase) ||
                                 description.Contains("USB 3.0", StringComparison.OrdinalIgnoreCase) ||
                                 description.Contains("eXtensible Host Controller",
                                     StringComparison.OrdinalIgnoreCase);
                    available = available || isUsb3;
                    details.AppendLine(
                        $"{(isUsb3 ? PassedSymbol : FailedSymbol)} {description}: {(isUsb3 ? "USB 3.0 available" : "USB 3.0 not available")}");
                }
            }
        }
        catch (ManagementException ex)
        {
            // Lines appended before the exception are kept, so the details can mix controller
            // results and the error message.
            details.AppendLine($"{FailedSymbol} An error occurred while querying WMI data: " + ex.Message);
        }

        var status = available
            ? SystemCheckStatus.Passed
            : Options?.ErrorIsWarning == true
                ? SystemCheckStatus.Warning
                : SystemCheckStatus.Failed;

        // Trim drops the trailing newline from the last appended line.
        return Task.FromResult((status, details.ToString().Trim()));
    }
}
