/*
 * Gathers devices from a fixed list of scanners, DirectInput first and then the registry-based
 * scan, into a new list on each call.
 */
using System.Collections.Generic;
using DalsaNex.Core.DeviceModels;
using DalsaNex.Devices.DirectInput;

namespace DalsaNex.Infrastructure.DeviceWatcher
{
    public class DeviceManager
    {
        private List<IDeviceScanner> _scanners = new()
        {
            new DirectInputScanner(),
            new EcosystemScanner()
        };

        public List<DeviceDescriptor> GetAllDevices()
        {
            var devices = new List<DeviceDescriptor>();
            foreach (var scanner in _scanners)
            {
                // No duplicates are removed across scanners.
                devices.AddRange(scanner.Scan());
            }
            return devices;
        }
    }
}
