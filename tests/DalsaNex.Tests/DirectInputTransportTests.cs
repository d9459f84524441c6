/*
 * Exercises DirectInputTransport against attached device instances. After Connect, the transport
 * must list absolute axes in a fixed order whatever their declaration order, and report their
 * logical ranges and trimmed hardware names. Once polling starts, it must deliver the current
 * joystick state through OnStateUpdated. A failed Connect must return false, raise OnError and
 * leave the transport disconnected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalsaNex.Devices.DirectInput;
using SharpDX.DirectInput;
using Xunit;

namespace DalsaNex.Tests
{
    public class DirectInputTransportTests
    {
        /// <summary>
        /// Builds an absolute axis. ObjectType decides which state field the axis is read from
        /// (RzAxis shows up as RotationZ), and LogicalRange becomes the range the transport
        /// reports.
        /// </summary>
        private static DeviceObjectInstance Axis(Guid type, int instance, int offset, string name, int min, int max) => new DeviceObjectInstance
        {
            ObjectId = new DeviceObjectId(DeviceObjectTypeFlags.AbsoluteAxis, instance),
            ObjectType = type,
            Offset = offset,
            Name = name,
            LogicalRange = new InputRange(min, max)
        };

        [Fact]
        public async Task Connect_ReportsAxesInCanonicalOrderWithRangesNamesAndLiveState()
        {
            // The axes are declared out of order and mixed with a push button, so the order
            // assertion checks both the sorting and that buttons are skipped.
            var device = DirectInput.Attach(
                new DeviceInstance { InstanceGuid = Guid.NewGuid(), InstanceName = "Pedalera de prueba", Type = DeviceType.Joystick },
                Axis(ObjectGuid.RzAxis, 5, 20, "Freno", 0, 1023),
                new DeviceObjectInstance { ObjectId = new DeviceObjectId(DeviceObjectTypeFlags.PushButton, 0), Offset = 48, Name = "Botón 0" },
                Axis(ObjectGuid.XAxis, 0, 0, "Volante", -32768, 32767),
                Axis(ObjectGuid.Slider, 6, 24, "Embrague", 0, 4095),
                Axis(ObjectGuid.Slider, 7, 28, " Auxiliar ", 0, 0),
                Axis(ObjectGuid.YAxis, 1, 4, "Acelerador", 0, 65535));
            device.State = new JoystickState { X = -120, Y = 40000, RotationZ = 512, Sliders = { [0] = 7, [1] = 9 } };

            // A 1 ms interval makes the first update arrive quickly, and using disposes the
            // transport when the test ends.
            using var transport = new DirectInputTransport { PollingIntervalMs = 1 };
            Assert.True(transport.Connect(device.Instance.InstanceGuid));

            Assert.Equal(new[] { "X", "Y", "RotationZ", "Slider 0", "Slider 1" }, transport.GetAvailableInputs());

            var ranges = transport.GetInputRanges();
            Assert.Equal((-32768, 32767), ranges["X"]);
            Assert.Equal((0, 1023), ranges["RotationZ"]);
            Assert.Equal((0, 4095), ranges["Slider 0"]);
            // Auxiliar declares a 0..0 range, yet Slider 1 is expected at 0..65535, so an empty
            // logical range is replaced by the full 16-bit span.
            Assert.Equal((0, 65535), ranges["Slider 1"]);

            var names = transport.GetHardwareNames();
            Assert.Equal("Volante", names["X"]);
            Assert.Equal("Embrague", names["Slider 0"]);
            // The name " Auxiliar " is expected back without its surrounding spaces.
            Assert.Equal("Auxiliar", names["Slider 1"]);

            // RunContinuationsAsynchronously stops the awaiting test from running inline inside
            // the event handler that completes it. TrySetResult quietly ignores every update after
            // the first.
            var received = new TaskCompletionSource<Dictionary<string, int>>(TaskCreationOptions.RunContinuationsAsynchronously);
            transport.OnStateUpdated += state => received.TrySetResult(state);
            transport.StartPolling();
            // The ten-second limit turns a transport that never raises an update into a timeout
            // failure instead of a hung test.
            var values = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(-120, values["X"]);
            Assert.Equal(40000, values["Y"]);
            Assert.Equal(512, values["RotationZ"]);
            Assert.Equal(7, values["Slider 0"]);
            Assert.Equal(9, values["Slider 1"]);
        }

        [Fact]
        public void Connect_ToDeviceThatIsNotAttached_ReturnsFalseAndRaisesOnError()
        {
            using var transport = new DirectInputTransport();
            Exception? error = null;
            transport.OnError += ex => error = ex;

            // A freshly made GUID matches no attached instance.
            Assert.False(transport.Connect(Guid.NewGuid()));
            Assert.NotNull(error);
            Assert.False(transport.IsConnected);
        }
    }
}
