/*
 * Base for connected devices, adding ConnectTime, which Connect's remarks say is updated on
 * success.
 */
namespace Jalsavo.Sdk.Devices.Business.Entities
{
    public abstract class ConnectedDevice : Device
    {
        public DateTimeOffset ConnectTime { get; set; }
    }
}
