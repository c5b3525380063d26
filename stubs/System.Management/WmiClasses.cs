// Stand-in for System.Management (WMI): builds the Win32_* instances ElementsHub reads from this
// machine's /proc and /sys, with only the properties it reads. A property Linux has no source for
// is left out and reads as null.
using System.Text.RegularExpressions;

namespace System.Management;

internal static class WmiClasses
{
    private const string PciDevices = "/sys/bus/pci/devices";

    private static readonly Dictionary<string, Func<IEnumerable<Dictionary<string, object?>>>> Classes =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Win32_OperatingSystem"] = OperatingSystem,
            ["Win32_Processor"] = Processor,
            ["Win32_BaseBoard"] = () => [new() { ["SerialNumber"] = ReadSys("/sys/class/dmi/id/board_serial") }],
            ["Win32_DiskDrive"] = DiskDrives,
            ["Win32_VideoController"] = VideoControllers,
            ["Win32_USBController"] = UsbControllers
        };

    /// <summary>
    /// Answers "SELECT … FROM class"; a class not listed throws as WMI does for an invalid class.
    /// </summary>
    internal static IReadOnlyList<ManagementObject> Query(string query)
    {
        var className = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        if (!Classes.TryGetValue(className, out var instances))
            throw new ManagementException($"Invalid class \"{className}\"");

        return instances().Select(properties => new ManagementObject(properties)).ToList();
    }

    /// <summary>
    /// Sizes in KiB as WMI gives them; free memory is what Linux counts as available.
    /// </summary>
    private static IEnumerable<Dictionary<string, object?>> OperatingSystem()
    {
        var memInfo = File.ReadLines("/proc/meminfo")
            .Select(line => line.Split(':', 2))
            .ToDictionary(parts => parts[0], parts => ulong.Parse(parts[1].Trim().Split(' ')[0]));
        var osRelease = File.Exists("/etc/os-release") ? File.ReadAllLines("/etc/os-release") : [];
        var caption = osRelease.FirstOrDefault(line => line.StartsWith("PRETTY_NAME="))?["PRETTY_NAME=".Length..]
            .Trim('"');

        yield return new()
        {
            ["Caption"] = caption ?? ReadSys("/proc/sys/kernel/ostype"),
            ["TotalVisibleMemorySize"] = memInfo["MemTotal"],
            ["FreePhysicalMemory"] = memInfo.GetValueOrDefault("MemAvailable", memInfo["MemFree"])
        };
    }

    private static IEnumerable<Dictionary<string, object?>> Processor()
    {
        var name = File.ReadLines("/proc/cpuinfo").FirstOrDefault(line => line.StartsWith("model name"))
            ?.Split(':', 2)[1].Trim();

        yield return new() { ["Name"] = name };
    }

    /// <summary>
    /// Block devices backed by a device (not loop or RAM disks).
    /// </summary>
    private static IEnumerable<Dictionary<string, object?>> DiskDrives()
    {
        foreach (var disk in Directory.EnumerateDirectories("/sys/block").Order())
        {
            if (!Directory.Exists(Path.Combine(disk, "device")) || Path.GetFileName(disk).StartsWith("loop"))
                continue;

            yield return new()
            {
                ["SerialNumber"] = ReadSys(Path.Combine(disk, "device", "serial")) ?? ReadSys(Path.Combine(disk, "serial"))
            };
        }
    }

    /// <summary>
    /// PCI display controllers (class 03), named by their kernel driver, else by vendor and device id.
    /// </summary>
    private static IEnumerable<Dictionary<string, object?>> VideoControllers()
    {
        foreach (var device in PciDevicesOfClass(0x03))
        {
            var driver = Path.Combine(device, "driver");
            var name = Directory.Exists(driver)
                ? Path.GetFileName(new DirectoryInfo(driver).ResolveLinkTarget(true)?.FullName)
                : $"{ReadSys(Path.Combine(device, "vendor"))}:{ReadSys(Path.Combine(device, "device"))}";

            yield return new() { ["Name"] = name };
        }
    }

    /// <summary>
    /// PCI USB controllers (class 0C03), described by their interface: 0x30 is xHCI, the USB 3
    /// controller.
    /// </summary>
    private static IEnumerable<Dictionary<string, object?>> UsbControllers()
    {
        foreach (var device in PciDevicesOfClass(0x0C03))
        {
            var kind = (Convert.ToInt32(ReadSys(Path.Combine(device, "class")), 16) & 0xFF) switch
            {
                0x00 => "UHCI",
                0x10 => "OHCI",
                0x20 => "EHCI",
                0x30 => "xHCI",
                0x40 => "USB4",
                _ => "USB"
            };

            yield return new() { ["Description"] = $"{kind} Host Controller ({Path.GetFileName(device)})" };
        }
    }

    /// <summary>
    /// PCI devices whose class code starts with the given base class (and sub class, if given as four
    /// hex digits).
    /// </summary>
    private static IEnumerable<string> PciDevicesOfClass(int classPrefix)
    {
        if (!Directory.Exists(PciDevices)) yield break;

        var shift = classPrefix > 0xFF ? 8 : 16;
        foreach (var device in Directory.EnumerateDirectories(PciDevices).Order())
        {
            var classCode = ReadSys(Path.Combine(device, "class"));
            if (classCode != null && Convert.ToInt32(classCode, 16) >> shift == classPrefix) yield return device;
        }
    }

    /// <summary>
    /// The trimmed content of a /proc or /sys file, or null when it is missing, empty or unreadable.
    /// </summary>
    private static string? ReadSys(string path)
    {
        try
        {
            var text = File.ReadAllText(path).Trim();
            return text.Length > 0 ? text : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
