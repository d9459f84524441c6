// STAND-IN de SharpDX.DirectInput: no es el paquete real.
// El registro de paquetes de este entorno no sirve SharpDX.DirectInput y en estas máquinas no hay
// mandos de juego ni host DirectInput. Este stand-in sustituye al host de dispositivos: solo tiene los
// miembros que llaman DirectInputScanner y DirectInputTransport, más DirectInput.Attach, la única forma
// de conectar un dispositivo simulado en memoria. No trae dispositivos ni valores propios.
// Donde el paquete real se sirva, SharpDX.DirectInput 4.2.0 reemplaza la referencia a este proyecto.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Keyboard,
        Joystick,
        Gamepad,
        Driving,
        Flight,
        FirstPerson
    }

    public enum DeviceClass
    {
        All,
        GameControl
    }

    [Flags]
    public enum DeviceEnumerationFlags
    {
        AttachedOnly = 1
    }

    [Flags]
    public enum CooperativeLevel
    {
        NonExclusive = 2,
        Background = 8
    }

    [Flags]
    public enum DeviceObjectTypeFlags
    {
        AbsoluteAxis = 2,
        Axis = 3,
        PushButton = 4
    }

    public static class ObjectGuid
    {
        public static readonly Guid XAxis = new Guid("A36D02E0-C9F3-11CF-BFC7-444553540000");
        public static readonly Guid YAxis = new Guid("A36D02E1-C9F3-11CF-BFC7-444553540000");
        public static readonly Guid ZAxis = new Guid("A36D02E2-C9F3-11CF-BFC7-444553540000");
        public static readonly Guid RxAxis = new Guid("A36D02F4-C9F3-11CF-BFC7-444553540000");
        public static readonly Guid RyAxis = new Guid("A36D02F5-C9F3-11CF-BFC7-444553540000");
        public static readonly Guid RzAxis = new Guid("A36D02E3-C9F3-11CF-BFC7-444553540000");
        public static readonly Guid Slider = new Guid("A36D02E4-C9F3-11CF-BFC7-444553540000");
    }

    public readonly record struct InputRange(int Minimum, int Maximum);

    public readonly record struct DeviceObjectId(DeviceObjectTypeFlags Flags, int InstanceNumber);

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
        public Guid ProductGuid { get; set; }
        public string InstanceName { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public DeviceType Type { get; set; }
    }

    public class DeviceObjectInstance
    {
        public DeviceObjectId ObjectId { get; set; }
        public Guid ObjectType { get; set; }
        public int Offset { get; set; }
        public string Name { get; set; } = string.Empty;

        // Solo del stand-in: rango lógico que el dispositivo simulado informa para este objeto.
        public InputRange LogicalRange { get; set; }
    }

    public class ObjectProperties
    {
        public InputRange LogicalRange { get; init; }
        public InputRange Range { get; set; }
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }
    }

    public class JoystickState
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RotationX { get; set; }
        public int RotationY { get; set; }
        public int RotationZ { get; set; }
        public int[] Sliders { get; } = new int[2];
    }

    /// <summary>
    /// Dispositivo simulado conectado con DirectInput.Attach: sus objetos y el estado actual que fija quien llama.
    /// </summary>
    public class SimulatedDevice
    {
        internal SimulatedDevice(DeviceInstance instance, DeviceObjectInstance[] objects)
        {
            Instance = instance;
            Objects = objects;
            Properties = objects.ToDictionary(o => o.ObjectId, o => new ObjectProperties { LogicalRange = o.LogicalRange, Range = o.LogicalRange });
        }

        public DeviceInstance Instance { get; }
        public IReadOnlyList<DeviceObjectInstance> Objects { get; }
        internal Dictionary<DeviceObjectId, ObjectProperties> Properties { get; }
        public JoystickState State { get; set; } = new JoystickState();
    }

    public class DirectInput : IDisposable
    {
        private static readonly List<SimulatedDevice> Attached = new();

        public static SimulatedDevice Attach(DeviceInstance instance, params DeviceObjectInstance[] objects)
        {
            var device = new SimulatedDevice(instance, objects);
            lock (Attached)
            {
                Attached.Add(device);
            }
            return device;
        }

        internal static SimulatedDevice? Find(Guid instanceGuid)
        {
            lock (Attached)
            {
                return Attached.FirstOrDefault(d => d.Instance.InstanceGuid == instanceGuid);
            }
        }

        /// <summary>
        /// Flags are ignored here, and any class but All only drops keyboards, while the real call
        /// enumerates through DirectInput by class and flags.
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            lock (Attached)
            {
                return Attached
                    .Select(d => d.Instance)
                    .Where(i => deviceClass == DeviceClass.All || i.Type != DeviceType.Keyboard)
                    .ToList();
            }
        }

        public void Dispose()
        {
        }
    }

    public class Device : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Joystick : Device
    {
        private readonly SimulatedDevice _device;
        private bool _acquired;

        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
            // An unknown GUID throws ArgumentException here, where the real constructor fails with
            // a SharpDXException.
            _device = DirectInput.Find(deviceGuid) ?? throw new ArgumentException($"No hay ningún dispositivo conectado con el GUID {deviceGuid}.");
        }

        public DeviceProperties Properties { get; } = new DeviceProperties();

        /// <summary>
        /// Empty body: nothing is checked or applied, unlike the real call, which hands the handle
        /// and level to DirectInput.
        /// </summary>
        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level)
        {
        }

        public IList<DeviceObjectInstance> GetObjects() => _device.Objects.ToList();

        public ObjectProperties GetObjectPropertiesById(DeviceObjectId objectId) => _device.Properties[objectId];

        public void Acquire() => _acquired = true;

        public void Unacquire() => _acquired = false;

        /// <summary>
        /// Only the acquired flag is checked here; the real Poll raises a SharpDXException on
        /// failure instead.
        /// </summary>
        public void Poll()
        {
            if (!_acquired) throw new InvalidOperationException("El dispositivo no está adquirido.");
        }

        /// <summary>
        /// Returns the one JoystickState stored on the simulated device, so later changes show
        /// through it; the real call fills a new JoystickState each time.
        /// </summary>
        public JoystickState GetCurrentState() => _device.State;
    }
}
