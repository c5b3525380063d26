namespace Jalsavo.ElementsHub.Business.Entities;

/// <summary>
/// DTO class of Devices
/// </summary>
public record DeviceV1Dto
{
  /// <summary>
  /// Unique identifier of Device: SerialNumber or ApiAddress
  /// </summary>
  public required string Identifier { get; init; }

  /// <summary>
  /// Device Class: Porter / JalsaVoDevice / AesthetixDevice
  /// </summary>
  public required string DeviceClass { get; init; }

  /// <summary>
  /// Serial number of device or main component
  /// </summary>
  public required string SerialNumber { get; init; }

  /// <summary>
  /// Serial Numbers of Porter / (Sub)Bases / Components
  /// </summary>
  public required string[] SerialNumbers { get; init; }

  /// <summary>
  /// Hardware Versions
  /// </summary>
  public required string HardwareVersion { get; init; }

  /// <summary>
  /// FirmwareVersions
  /// </summary>
  public required string FirmwareVersion { get; init; }

  /// <summary>
  /// Software Versions of Porter
  /// </summary>
  public required string SoftwareVersion { get; init; }

  /// <summary>
  /// Version of Porter Components
  /// </summary>
  public required string[] ComponentVersions { get; init; }
}
