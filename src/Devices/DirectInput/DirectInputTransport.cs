/*
 * Reads one DirectInput joystick and streams its axis values. Connect stores the instance Guid and
 * calls ReconnectInternal, which builds the joystick, sets background non-exclusive access, sets
 * each axis range to its logical range, switches to raw calibration and acquires it; the polling
 * loop reuses that Guid to reconnect. StartPolling's background loop polls, re-acquires or
 * reconnects as needed and raises OnStateUpdated with keys named as ResolveAxisName names them, so
 * readings match GetAvailableInputs, GetInputRanges and GetHardwareNames. Disconnect cancels
 * polling and frees the joystick; Dispose also frees the DirectInput root.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DalsaNex.Core.Protocols;
using SharpDX.DirectInput;

namespace DalsaNex.Devices.DirectInput
{
    public class DirectInputTransport : IHardwareTransport
    {
        /// <summary>
        /// Root object from the constructor, kept across reconnects and freed only in Dispose.
        /// </summary>
        private SharpDX.DirectInput.DirectInput _directInput;
        private SharpDX.DirectInput.Joystick? _joystick;
        /// <summary>
        /// Holds the source from the latest StartPolling call only.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        private Guid _deviceId;

        // Invoco reflection manual para forzar modo raw ya que SharpDX.DirectInput no expone la propiedad Calibration de forma pública
        private static readonly System.Reflection.MethodInfo? SetPropertyMethod = typeof(Device)
            .GetMethod("SetProperty", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Mirrors DirectInput's DIPROPDWORD: a four-int header of 16 bytes plus one data int, 20
        /// bytes in all, in sequential order for StructureToPtr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DIPROPDWORD
        {
            public int dwSize;
            public int dwHeaderSize;
            public int dwObj;
            public int dwHow;
            public int dwData;
        }

        public event Action<System.Collections.Generic.Dictionary<string, int>>? OnStateUpdated;
        public event Action<Exception>? OnError;

        public bool IsConnected => _joystick != null;

        // Intervalo entre lecturas (ms), según la tasa de polling elegida en Configuración
        public int PollingIntervalMs { get; set; } = 8;

        public DirectInputTransport()
        {
            _directInput = new SharpDX.DirectInput.DirectInput();
        }

        public bool Connect(Guid deviceId)
        {
            // Releases any earlier device and stops its polling before the new Guid is stored.
            Disconnect();
            _deviceId = deviceId;
            return ReconnectInternal();
        }

        private bool ReconnectInternal()
        {
            try
            {
                // Unacquire and Dispose errors are ignored because the old object is dropped
                // either way.
                if (_joystick != null)
                {
                    try
                    {
                        _joystick.Unacquire();
                        _joystick.Dispose();
                    }
                    catch { }
                    _joystick = null;
                }

                // From here any exception reaches the outer catch, which raises OnError and
                // returns false.
                _joystick = new SharpDX.DirectInput.Joystick(_directInput, _deviceId);
                
                // Setear tamaño buffer a 128 para evitar overflow
                _joystick.Properties.BufferSize = 128;

                // Establecer nivel cooperativo en background con NonExclusive (para no frenar el juego)
                try
                {
                    _joystick.SetCooperativeLevel(IntPtr.Zero, CooperativeLevel.Background | CooperativeLevel.NonExclusive);
                }
                catch
                {
                    // Fallback silencioso
                }

                // Fijar el rango de cada eje a su rango lógico
                foreach (var deviceObject in _joystick.GetObjects())
                {
                    // Only objects flagged as axes get a range; buttons and other objects are
                    // skipped.
                    if ((deviceObject.ObjectId.Flags & (DeviceObjectTypeFlags.Axis | DeviceObjectTypeFlags.AbsoluteAxis)) != 0)
                    {
                        try
                        {
                            var props = _joystick.GetObjectPropertiesById(deviceObject.ObjectId);
                            int currentMin = props.LogicalRange.Minimum;
                            int currentMax = props.LogicalRange.Maximum;

                            // Only a non-empty logical range is applied, so an object reporting
                            // min 0 and max 0 keeps its previous range.
                            if (currentMax > currentMin)
                            {
                                props.Range = new InputRange(currentMin, currentMax);
                            }
                        }
                        catch
                        {
                            // Ignorar errores al fijar rangos
                        }
                    }
                }

                // Configurar modo de calibración raw
                SetRawCalibrationMode(_joystick);

                // Acquire comes last, after the buffer size, cooperative level and ranges are set.
                _joystick.Acquire();
                return true;
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex);
                return false;
            }
        }

        private static void SetRawCalibrationMode(SharpDX.DirectInput.Joystick joystick)
        {
            // No non-public SetProperty found means raw mode is skipped and defaults stay.
            if (SetPropertyMethod == null) return;

            // dwObj 0 with dwHow 0 addresses the whole device rather than one object.
            var prop = new DIPROPDWORD
            {
                dwSize = Marshal.SizeOf<DIPROPDWORD>(),
                dwHeaderSize = 16,
                dwObj = 0,
                dwHow = 0,
                dwData = 1 // 1 = DIPROPCALIBRATIONMODE_RAW
            };

            // Freed in the finally block even when Invoke throws.
            var ptr = Marshal.AllocHGlobal(prop.dwSize);
            try
            {
                // The buffer is new, so nothing old needs freeing; the property id goes in as a
                // pointer value, as DirectInput does for its predefined properties.
                Marshal.StructureToPtr(prop, ptr, false);
                // 10 = DIPROP_CALIBRATIONMODE
                SetPropertyMethod.Invoke(joystick, new object[] { new IntPtr(10), ptr });
            }
            catch
            {
                // Silencioso, si no se puede configurar el modo puro, usar defaults
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Returns the name used as a key in the polling dictionary, or null for non-axis objects
        /// and unknown offsets. sliderCount is shared by ref across one enumeration: the first
        /// slider is "Slider 0" and every later one "Slider 1", so three sliders give Slider 0,
        /// Slider 1, Slider 1.
        /// </summary>
        private string? ResolveAxisName(DeviceObjectInstance deviceObject, ref int sliderCount)
        {
            if ((deviceObject.ObjectId.Flags & (DeviceObjectTypeFlags.Axis | DeviceObjectTypeFlags.AbsoluteAxis)) == 0)
                return null;

            if (deviceObject.ObjectType == ObjectGuid.XAxis) return "X";
            if (deviceObject.ObjectType == ObjectGuid.YAxis) return "Y";
            if (deviceObject.ObjectType == ObjectGuid.ZAxis) return "Z";
            if (deviceObject.ObjectType == ObjectGuid.RxAxis) return "RotationX";
            if (deviceObject.ObjectType == ObjectGuid.RyAxis) return "RotationY";
            if (deviceObject.ObjectType == ObjectGuid.RzAxis) return "RotationZ";
            if (deviceObject.ObjectType == ObjectGuid.Slider)
            {
                return sliderCount++ == 0 ? "Slider 0" : "Slider 1";
            }

            // Axes without a standard type Guid are named by byte offset in the joystick state,
            // four bytes per value, in the same X-to-slider order.
            return deviceObject.Offset switch
            {
                0 => "X",
                4 => "Y",
                8 => "Z",
                12 => "RotationX",
                16 => "RotationY",
                20 => "RotationZ",
                24 => "Slider 0",
                28 => "Slider 1",
                _ => null
            };
        }

        public System.Collections.Generic.List<string> GetAvailableInputs()
        {
            // A set, since several objects can resolve to one name, such as extra sliders.
            var availableInputs = new System.Collections.Generic.HashSet<string>();
            // Without an open device each of the three reader methods returns an empty result.
            if (_joystick == null) return new System.Collections.Generic.List<string>();

            int sliderCount = 0;
            foreach (var deviceObject in _joystick.GetObjects())
            {
                var axisName = ResolveAxisName(deviceObject, ref sliderCount);
                if (!string.IsNullOrEmpty(axisName))
                {
                    availableInputs.Add(axisName);
                }
            }

            // Sort available inputs in a canonical order (X, Y, Z, RotationX, RotationY, RotationZ, Slider 0, Slider 1)
            string[] order = { "X", "Y", "Z", "RotationX", "RotationY", "RotationZ", "Slider 0", "Slider 1" };
            // Rebuilds the list in the fixed order, whatever order the device lists its objects.
            var sorted = new System.Collections.Generic.List<string>();
            foreach (var o in order)
            {
                if (availableInputs.Contains(o)) sorted.Add(o);
            }

            // Add any other custom sliders found
            foreach (var inp in availableInputs)
            {
                if (!sorted.Contains(inp)) sorted.Add(inp);
            }

            return sorted;
        }

        public System.Collections.Generic.Dictionary<string, (int Min, int Max)> GetInputRanges()
        {
            var ranges = new System.Collections.Generic.Dictionary<string, (int, int)>();
            if (_joystick == null) return ranges;

            int sliderCount = 0;
            foreach (var deviceObject in _joystick.GetObjects())
            {
                var axisName = ResolveAxisName(deviceObject, ref sliderCount);
                if (!string.IsNullOrEmpty(axisName))
                {
                    try
                    {
                        var props = _joystick.GetObjectPropertiesById(deviceObject.ObjectId);
                        int min = props.LogicalRange.Minimum;
                        int max = props.LogicalRange.Maximum;
                        // A range like 0..0 becomes 0..65535; a later object with the same name
                        // overwrites an earlier entry.
                        if (max <= min)
                        {
                            min = 0;
                            max = 65535;
                        }
                        ranges[axisName] = (min, max);
                    }
                    catch
                    {
                        // The fallback never replaces an earlier range read for the same name.
                        if (!ranges.ContainsKey(axisName))
                            ranges[axisName] = (0, 65535);
                    }
                }
            }
            return ranges;
        }

        public System.Collections.Generic.Dictionary<string, string> GetHardwareNames()
        {
            var names = new System.Collections.Generic.Dictionary<string, string>();
            if (_joystick == null) return names;

            int sliderCount = 0;
            foreach (var deviceObject in _joystick.GetObjects())
            {
                var axisName = ResolveAxisName(deviceObject, ref sliderCount);
                // Blank hardware names are skipped; for duplicate axis names the first trimmed
                // name wins.
                if (!string.IsNullOrEmpty(axisName) && !string.IsNullOrWhiteSpace(deviceObject.Name))
                {
                    if (!names.ContainsKey(axisName))
                    {
                        names[axisName] = deviceObject.Name.Trim();
                    }
                }
            }
            return names;
        }

        public void StartPolling()
        {
            if (_joystick == null) return;

            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            // OnStateUpdated runs on this thread-pool thread, so handlers that touch WPF objects
            // need to marshal to the UI thread.
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Null after a reconnect whose device creation failed; each pass retries.
                        if (_joystick == null)
                        {
                            // Intentar reconectar
                            ReconnectInternal();
                        }

                        if (_joystick != null)
                        {
                            try
                            {
                                // Recovery escalates: Poll, then Acquire and Poll, then a
                                // reconnect and one last Poll whose failure is ignored; if
                                // GetCurrentState then throws, the outer catch handles it.
                                _joystick.Poll();
                            }
                            catch
                            {
                                // Si el Poll falla (ej. el juego adquirió exclusivo), forzar Acquire
                                try
                                {
                                    _joystick.Acquire();
                                    _joystick.Poll();
                                }
                                catch
                                {
                                    // Reconectar si falla la adquisición
                                    ReconnectInternal();
                                    if (_joystick != null)
                                    {
                                        try
                                        {
                                            _joystick.Poll();
                                        }
                                        catch { }
                                    }
                                }
                            }

                            if (_joystick != null)
                            {
                                // Keys use ResolveAxisName's names; the six axes are always sent,
                                // even ones the device lacks, while sliders depend on the state
                                // array.
                                var state = _joystick.GetCurrentState();

                                // Extraemos los estados crudos directamente (Raw mode 0-65535)
                                var inputs = new System.Collections.Generic.Dictionary<string, int>
                                {
                                    { "X", state.X },
                                    { "Y", state.Y },
                                    { "Z", state.Z },
                                    { "RotationX", state.RotationX },
                                    { "RotationY", state.RotationY },
                                    { "RotationZ", state.RotationZ }
                                };
                                if (state.Sliders.Length > 0)
                                {
                                    inputs["Slider 0"] = state.Sliders[0];
                                }
                                if (state.Sliders.Length > 1)
                                {
                                    inputs["Slider 1"] = state.Sliders[1];
                                }

                                OnStateUpdated?.Invoke(inputs);
                            }
                        }

                        // Cancelling during this delay throws; the catch's delay on the same token
                        // throws again outside any try, which ends the task.
                        await Task.Delay(PollingIntervalMs, token); // Latencia baja según la tasa de polling elegida
                    }
                    catch
                    {
                        // Other failures wait 50 ms before retrying instead of spinning.
                        await Task.Delay(50, token);
                    }
                }
            }, token);
        }

        public void StopPolling()
        {
            // Only signals the token; a pass already underway may still finish after this returns.
            _cancellationTokenSource?.Cancel();
        }

        public void Disconnect()
        {
            // Cancels first so the loop stops retrying, then frees the joystick, ignoring errors
            // and clearing the field regardless.
            StopPolling();
            if (_joystick != null)
            {
                try
                {
                    _joystick.Unacquire();
                    _joystick.Dispose();
                }
                catch { }
                _joystick = null;
            }
        }

        public void Dispose()
        {
            Disconnect();
            try
            {
                // The joystick goes first, then the root it was created from.
                _directInput.Dispose();
            }
            catch { }
        }
    }
}
