/*
 * Detects two fixed USB devices that are set up with outside tools, by looking for their VID/PID
 * keys under the registry's USB enumeration and checking whether any instance is currently
 * present. Each hit becomes an ExternalDeviceDescriptor with a fixed Guid and either an address or
 * an executable path to open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalsaNex.Core.DeviceModels;
using Microsoft.Win32;

namespace DalsaNex.Infrastructure.DeviceWatcher
{
    public class EcosystemScanner : IDeviceScanner
    {
        /// <summary>
        /// Fixed Ids keep each device's identity the same on every scan, since no device instance
        /// Guid is read here.
        /// </summary>
        private static readonly Guid AntaKnobGuid = new Guid("342DE4CF-0000-0000-0000-000000000001");
        private static readonly Guid IFlagGuid    = new Guid("1A867523-0000-0000-0000-000000000002");

        public IEnumerable<DeviceDescriptor> Scan()
        {
            var devices = new List<DeviceDescriptor>();

            // Descriptors are added only for devices that pass their check; the list is empty when
            // neither does.
            if (IsAntaKnobPresent())
            {
                devices.Add(new ExternalDeviceDescriptor
                {
                    Id       = AntaKnobGuid,
                    Name     = "ObviRo AntaKnob",
                    Manufacturer = "ObviRo",
                    Vid      = "342D",
                    Pid      = "E4CF",
                    Category = DeviceCategory.SimRacing,
                    IsObviRoDevice = true,
                    IsConnected = true,
                    DeviceTypeBadge = "MACROPAD & ROTARY KNOB",
                    ActionButtonText = "CONFIGURAR EN VIA ↗",
                    ConfigType = "VIA",
                    ActionUrl  = "https://usevia.app"
                });
            }

            if (IsIFlagPresent())
            {
                devices.Add(new ExternalDeviceDescriptor
                {
                    Id       = IFlagGuid,
                    Name     = "ObviRo iFlag",
                    Manufacturer = "ObviRo",
                    Vid      = "1A86",
                    Pid      = "7523",
                    Category = DeviceCategory.SimRacing,
                    IsObviRoDevice = true,
                    IsConnected = true,
                    DeviceTypeBadge = "RGB MATRIX TELEMETRÍA",
                    ActionButtonText = "ABRIR SIMHUB ↗",
                    ConfigType = "SimHub",
                    AppPath    = @"C:\Program Files (x86)\SimHub\SimHubWPF.exe"
                });
            }

            return devices;
        }

        private static bool IsAntaKnobPresent()
        {
            try
            {
                // A missing key gives false, and any registry error is caught and treated as
                // absent.
                using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_342D&PID_E4CF");
                return key != null && HasPresentInstance(key);
            }
            catch { return false; }
        }

        private static bool IsIFlagPresent()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_1A86&PID_7523");
                // Also reports the device when the program's executable exists at its fixed path,
                // even with no USB instance present.
                if (key != null && HasPresentInstance(key)) return true;
                return File.Exists(@"C:\Program Files (x86)\SimHub\SimHubWPF.exe");
            }
            catch { return false; }
        }

        // Enum\USB conserva la clave tras desconectar; solo una instancia presente tiene la subclave volátil "Control"
        private static bool HasPresentInstance(RegistryKey key)
        {
            // True if any instance subkey under the VID/PID key has a Control subkey; each opened
            // subkey is disposed right after the check.
            return Array.Exists(key.GetSubKeyNames(), instance =>
            {
                using var control = key.OpenSubKey(instance + @"\Control");
                return control != null;
            });
        }
    }
}
