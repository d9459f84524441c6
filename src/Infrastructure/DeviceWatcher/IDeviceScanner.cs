/*
 * Single-method contract DeviceManager uses to gather descriptors from each detection source.
 */
using System.Collections.Generic;
using DalsaNex.Core.DeviceModels;

namespace DalsaNex.Infrastructure.DeviceWatcher
{
    public interface IDeviceScanner
    {
        IEnumerable<DeviceDescriptor> Scan();
    }
}
