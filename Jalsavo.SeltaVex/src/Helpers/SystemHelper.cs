/*
 * Reads machine details through WMI queries from System.Management, a Windows facility, with one
 * registry fallback for the organization name. Each public method catches its own exceptions and
 * returns a fallback value instead of throwing, and every query reads only its first row. Several
 * methods use one fallback when the query yields no value and another when it throws, so callers
 * can tell the two apart. The hardware ID combines three private lookups into one hashed string.
 */
using System.Management;
using System.Net.NetworkInformation;

namespace Jalsavo.SeltaVex.Helpers;

public static class SystemHelper
{
    public static string GetCompanyName()
    {
        try
        {
            // Try to query the operating system for the company name
            using var searcher = new ManagementObjectSearcher("SELECT Organization FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            var organization = results
                .Cast<ManagementObject>()
                .FirstOrDefault()?["Organization"]?.ToString();
            
            // If the query retrieved an actual value, ship it.
            if (!string.IsNullOrEmpty(organization)) return organization;
        }
        catch (Exception) {}
        
        // Reached when the WMI query throws or returns no value.
        try
        { 
            // If the operating system could not be interrogated, use the official unaltered registry.
            using var key = Microsoft.Win32.Registry.LocalMachine
                           .OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // A missing key or value gives "unknown", but an empty registry value is returned as
            // an empty string, since ?? only replaces null.
            return key?.GetValue("RegisteredOrganization")?.ToString() ?? "unknown";
        }
        catch (Exception) {}

        // Worst case, return a placeholder.
        return "unknown";
    }
    
    public static string GetOsInfoWindows()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            return results
                .Cast<ManagementObject>().FirstOrDefault()?["Caption"]?.ToString() ?? "Unknown OS";
        }
        catch (Exception)
        {
            return "unknown";
        }
    }
    
    public static string GetProcessorInfoWindows()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor");
            using var results = searcher.Get();
            return results
                .Cast<ManagementObject>().FirstOrDefault()?["Name"]?.ToString() ?? "Unknown CPU";
        }
        catch (Exception)
        {
            return "unknown";
        }
    }
    
    /// <summary>
    /// TotalVisibleMemorySize is reported in kilobytes, so dividing by 1024 * 1024 gives GiB:
    /// 16,777,216 KB becomes 16.0. No row gives 0, and a failure gives -1.
    /// </summary>
    public static double GetRamInfoWindows()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT TotalVisibleMemorySize FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            return Convert.ToDouble(results
                           .Cast<ManagementObject>().FirstOrDefault()?["TotalVisibleMemorySize"] ?? 0) / (1024.0 * 1024.0);
        }
        catch (Exception)
        {
            return -1;
        }
    }
    
    /// <summary>
    /// Uses the same kilobyte-to-GiB conversion as GetRamInfoWindows, applied to free physical
    /// memory, with 0 for no row and -1 on failure.
    /// </summary>
    public static double GetFreeMemoryWindows()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT FreePhysicalMemory FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            return Convert.ToDouble(results
                           .Cast<ManagementObject>().FirstOrDefault()?["FreePhysicalMemory"] ?? 0) / (1024.0 * 1024.0);
        }
        catch (Exception)
        {
            return -1;
        }
    }

    public static string GetAntivirusName()
    {
        try
        {
            // Queries the root\SecurityCenter2 namespace rather than the default one, and only the
            // first registered product is named even when several are listed.
            using var searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT displayName FROM AntiVirusProduct");
            using var results = searcher.Get();
            return results.Cast<ManagementObject>()
                .FirstOrDefault()?["displayName"]?.ToString() ?? "No antivirus detected";
        }
        catch (Exception)
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Each part falls back to "unknown" on its own, so the hash input always has the form "a-b-c",
    /// e.g. "unknown-unknown-unknown" when all three lookups fail; null comes back only if hashing
    /// throws.
    /// </summary>
    public static string? GetUniqueHardwareId()
    {
        try
        {
            var cpuId = GetCpuId();
            var motherboardSerial = GetMotherboardSerialNumber();
            var diskSerial = GetDiskSerialNumber();

            return CryptoHelper.ToSha256($"{cpuId}-{motherboardSerial}-{diskSerial}");
        }
        catch (Exception)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Retrieves the name of the first GPU and its total RAM in GiB.
    /// </summary>
    /// <returns>GPU name and total RAM in GiB.</returns>
    public static string GetGpuInfo()
    {
        try
        {
            using var searcher =
                new ManagementObjectSearcher("SELECT Name, AdapterRAM FROM Win32_VideoController");
            using var results = searcher.Get();
            // The loop returns inside its first iteration, so only the first video controller is
            // described.
            foreach (ManagementObject obj in results)
            {
                var name = obj["Name"]?.ToString()?.Trim() ?? "Unknown GPU";
                var ramBytes = Convert.ToUInt64(obj["AdapterRAM"] ?? 0);
                // Integer division truncates: 4,294,967,296 bytes gives 4 GiB, while 1.5 GiB
                // reports 1, and a missing AdapterRAM value reports 0.
                var ramGiB = ramBytes / 1073741824UL; // Convert bytes to GiB

                return $"{name}, RAM: {ramGiB} GiB";
            }

            return "No GPU found.";
        }
        catch (Exception ex)
        {
            // Unlike the other methods, a failure here returns text built from the exception
            // message.
            return "An error occurred: " + ex.Message;
    
        }
    }
    
    /// <summary>
    /// These lookups feed the hardware ID; each returns "unknown" both when nothing is found and
    /// when the query throws.
    /// </summary>
    private static string GetCpuId()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
            using var results = searcher.Get();
            return results
                .Cast<ManagementObject>().FirstOrDefault()?["ProcessorId"]?.ToString() ?? "unknown";
        }
        catch
        {
            return "unknown";
        }
    }

    private static string GetMotherboardSerialNumber()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
            using var results = searcher.Get();
            return results
                .Cast<ManagementObject>().FirstOrDefault()?["SerialNumber"]?.ToString() ?? "unknown";
        }
        catch
        {
            return "unknown";
        }
    }

    private static string GetDiskSerialNumber()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive");
            using var results = searcher.Get();
            return results
                .Cast<ManagementObject>().FirstOrDefault()?["SerialNumber"]?.ToString() ?? "unknown";
        }
        catch
        {
            return "unknown";
        }
    }
}
