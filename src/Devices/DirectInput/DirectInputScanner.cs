/*
 * Lists attached DirectInput game controllers as descriptors. Scan enumerates twice, first the
 * game-control class, then every device filtered to joystick, first-person, driving, flight and
 * gamepad types, and a shared set of instance Guids keeps a device found by both passes from
 * appearing twice. CreateDescriptor turns each entry into a descriptor, deriving hex VID and PID
 * strings, a vendor flag and display texts from the device name and product Guid.
 */
using System;
using System.Collections.Generic;
using DalsaNex.Core.DeviceModels;
using DalsaNex.Infrastructure.DeviceWatcher;
using SharpDX.DirectInput;

namespace DalsaNex.Devices.DirectInput
{
    public class DirectInputScanner : IDeviceScanner
    {
        public IEnumerable<DeviceDescriptor> Scan()
        {
            var list = new List<DeviceDescriptor>();
            // HashSet.Add returns false for a repeat, which is how both passes skip devices
            // already added.
            var seenGuids = new HashSet<Guid>();

            try
            {
                // A DirectInput failure lands in the empty catch, so Scan returns what it had
                // gathered, possibly nothing, instead of throwing.
                using var directInput = new SharpDX.DirectInput.DirectInput();
                
                // 1. Enumeración de dispositivos de control de juego (DeviceClass.GameControl)
                var gameControlDevices = directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
                foreach (var device in gameControlDevices)
                {
                    if (seenGuids.Add(device.InstanceGuid))
                    {
                        list.Add(CreateDescriptor(device));
                    }
                }

                // 2. Enumeración de todos los dispositivos (DeviceClass.All) que sean Sticks, Gamepads, volantes o de vuelo
                var allDevices = directInput.GetDevices(DeviceClass.All, DeviceEnumerationFlags.AttachedOnly);
                foreach (var device in allDevices)
                {
                    if (device.Type == DeviceType.Joystick ||
                        device.Type == DeviceType.FirstPerson ||
                        device.Type == DeviceType.Driving ||
                        device.Type == DeviceType.Flight ||
                        device.Type == DeviceType.Gamepad)
                    {
                        if (seenGuids.Add(device.InstanceGuid))
                        {
                            list.Add(CreateDescriptor(device));
                        }
                    }
                }
            }
            catch
            {
                // Silencioso si falla el llamado a DirectInput
            }

            return list;
        }

        private static DirectInputDeviceDescriptor CreateDescriptor(DeviceInstance instance)
        {
            // Extraer el VID y PID del ProductGuid
            // Los primeros 4 bytes del ProductGuid contienen el VID (2 bytes) y PID (2 bytes) en Little Endian
            var guidBytes = instance.ProductGuid.ToByteArray();
            // A Guid's first four bytes are its first field in little-endian order: a first field
            // of 0x56781234 gives bytes 34 12 78 56, so VID is 0x1234 and PID 0x5678.
            ushort vidValue = BitConverter.ToUInt16(guidBytes, 0);
            ushort pidValue = BitConverter.ToUInt16(guidBytes, 2);
            
            // Four uppercase hex digits with leading zeros, so 0xAB becomes "00AB".
            var vid = vidValue.ToString("X4");
            var pid = pidValue.ToString("X4");

            // A blank instance name falls back to the product name.
            var deviceName = string.IsNullOrWhiteSpace(instance.InstanceName) ? instance.ProductName : instance.InstanceName;
            
            // Set by any of several name fragments, matched case-insensitively, or by either of
            // two fixed vendor ids; it also picks the Manufacturer text.
            bool isObviRo = deviceName.Contains("ObviRo", StringComparison.OrdinalIgnoreCase) ||
                            deviceName.Contains("Anta", StringComparison.OrdinalIgnoreCase) ||
                            deviceName.Contains("Pico", StringComparison.OrdinalIgnoreCase) ||
                            deviceName.Contains("RP2040", StringComparison.OrdinalIgnoreCase) ||
                            vidValue == 0x2E8A ||
                            vidValue == 0x239A;

            // Determinamos subtítulos y descripciones descriptivas informativas sin lógicas pesadas
            string subtitle = "DISPOSITIVO DIRECTINPUT";
            string desc = "Controlador USB plug & play compatible con simuladores.";

            // Order matters: a brake match wins, and "Pedals Pro" is tested before the broader
            // "Pedal" since any name with the first also contains the second; other names keep the
            // generic texts.
            if (deviceName.Contains("AntaBrake", StringComparison.OrdinalIgnoreCase) || deviceName.Contains("Brake", StringComparison.OrdinalIgnoreCase))
            {
                subtitle = "FRENO DE MANO";
                desc = "Freno de mano analógico para simracing.";
            }
            else if (deviceName.Contains("Pedals Pro", StringComparison.OrdinalIgnoreCase))
            {
                subtitle = "ADAPTADOR LOGITECH";
                desc = "Adaptador USB para pedaleras Logitech a PC.";
            }
            else if (deviceName.Contains("Pedal", StringComparison.OrdinalIgnoreCase))
            {
                subtitle = "PEDALERA LOAD CELL";
                desc = "Pedalera de competición de alta resolución.";
            }
            else if (deviceName.Contains("Wheel", StringComparison.OrdinalIgnoreCase) || deviceName.Contains("Volante", StringComparison.OrdinalIgnoreCase))
            {
                subtitle = "VOLANTE DIRECTINPUT";
                desc = "Base o volante compatible con simuladores.";
            }

            // Id equals InstanceGuid; IsConnected is true because only attached devices are
            // enumerated.
            return new DirectInputDeviceDescriptor
            {
                Id = instance.InstanceGuid,
                InstanceGuid = instance.InstanceGuid,
                Name = deviceName.Trim(),
                Manufacturer = isObviRo ? "ObviRo" : "DirectInput",
                Vid = vid,
                Pid = pid,
                Category = DeviceCategory.SimRacing,
                IsObviRoDevice = isObviRo,
                IsConnected = true,
                Subtitle = subtitle,
                Description = desc,
                ActionButtonText = "CALIBRAR",
                ConfigType = "DirectInput"
            };
        }
    }
}
