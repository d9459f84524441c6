/*
 * Checks that a device scan over attached DirectInput instances returns each game controller once
 * as a DirectInputDeviceDescriptor. Each descriptor carries a VID and PID read from the product
 * GUID, plus a subtitle, a manufacturer and an ObviRo flag. Keyboards are left out of the result.
 */
using System;
using System.Linq;
using DalsaNex.Devices.DirectInput;
using DalsaNex.Infrastructure.DeviceWatcher;
using SharpDX.DirectInput;
using Xunit;

namespace DalsaNex.Tests
{
    public class DeviceScanTests
    {
        [Fact]
        public void GetAllDevices_ListsAttachedControllersOnceWithVidPidAndKind()
        {
            // The first GUID group c24f046d gives Vid 046D from its low four hex digits and Pid
            // C24F from its high four, as the assertion below expects.
            var wheel = DirectInput.Attach(new DeviceInstance
            {
                InstanceGuid = Guid.NewGuid(),
                ProductGuid = new Guid("c24f046d-0000-0000-0000-504944564944"),
                InstanceName = "Logitech G29 Driving Force Racing Wheel",
                Type = DeviceType.Driving
            });
            // InstanceName is empty but ProductName is set, so the Name assertion expects the scan
            // to fall back to the product name. The entry must also come back flagged as ObviRo
            // with the handbrake subtitle.
            var brake = DirectInput.Attach(new DeviceInstance
            {
                InstanceGuid = Guid.NewGuid(),
                ProductGuid = new Guid("10022e8a-0000-0000-0000-504944564944"),
                InstanceName = "",
                ProductName = "ObviRo AntaBrake",
                Type = DeviceType.Joystick
            });
            // This entry has no ProductGuid and is typed as a keyboard; the last assertion expects
            // the scan to skip it.
            var keyboard = DirectInput.Attach(new DeviceInstance
            {
                InstanceGuid = Guid.NewGuid(),
                InstanceName = "Teclado USB",
                Type = DeviceType.Keyboard
            });

            var devices = new DeviceManager().GetAllDevices();

            // Assert.Single fails on zero or several matches, so this also proves the wheel is not
            // listed twice.
            var g29 = Assert.IsType<DirectInputDeviceDescriptor>(Assert.Single(devices, d => d.Id == wheel.Instance.InstanceGuid));
            Assert.Equal(("046D", "C24F"), (g29.Vid, g29.Pid));
            Assert.Equal("VOLANTE DIRECTINPUT", g29.Subtitle);
            Assert.False(g29.IsObviRoDevice);
            Assert.Equal("DirectInput", g29.Manufacturer);
            Assert.Equal(wheel.Instance.InstanceGuid, g29.InstanceGuid);

            var anta = Assert.IsType<DirectInputDeviceDescriptor>(Assert.Single(devices, d => d.Id == brake.Instance.InstanceGuid));
            Assert.Equal("ObviRo AntaBrake", anta.Name);
            Assert.Equal(("2E8A", "1002"), (anta.Vid, anta.Pid));
            Assert.Equal("FRENO DE MANO", anta.Subtitle);
            Assert.True(anta.IsObviRoDevice);
            Assert.Equal("ObviRo", anta.Manufacturer);

            Assert.DoesNotContain(devices, d => d.Id == keyboard.Instance.InstanceGuid);
        }
    }
}
