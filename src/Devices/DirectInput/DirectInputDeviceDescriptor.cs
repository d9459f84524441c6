/*
 * Descriptor for a DirectInput device, keeping the instance Guid that can be passed to
 * DirectInputTransport.Connect.
 */
using System;
using DalsaNex.Core.DeviceModels;

namespace DalsaNex.Devices.DirectInput
{
    public class DirectInputDeviceDescriptor : DeviceDescriptor
    {
        public Guid InstanceGuid { get; set; }
        public override string ProtocolName => "DirectInput";
    }
}
