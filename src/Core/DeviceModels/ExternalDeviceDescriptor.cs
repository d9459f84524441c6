/*
 * Describes externally configured devices: ProtocolName echoes ConfigType, and ActionUrl or
 * AppPath names what to open.
 */
namespace DalsaNex.Core.DeviceModels
{
    public class ExternalDeviceDescriptor : DeviceDescriptor
    {
        public override string ProtocolName => ConfigType;
        public string ActionUrl { get; set; } = string.Empty;
        public string AppPath { get; set; } = string.Empty;
    }
}
