/*
 * A key and value passed into device connect, command, calibration and measurement operations.
 */
namespace Jalsavo.Sdk.Devices.Business.Entities
{
    public record DeviceOperationParameter
    {
        public required string Key { get; set; }

        public object? Value { get; set; }
    }
}
