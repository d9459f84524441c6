/*
 * Main view model of the WPF window, built on CommunityToolkit.Mvvm. It lists devices from
 * DeviceManager and selects one. For a DirectInput device it opens a transport whose state events
 * update each AxisInfo on the UI thread through MathProcessor. When a device is selected, its axis
 * list is built from the reported inputs, the Windows registry calibration, a role inferred from
 * names and a per-GUID auto profile. After loading, any edit to an axis saves that profile again.
 * Commands write, reset or reload the registry calibration, import and export JSON profiles,
 * switch views, open external targets, copy diagnostics and check for updates. The SelectedDevice
 * setter drives OnDeviceSelected, which always tears down the previous transport before building
 * new axes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using DalsaNex.Core.DeviceModels;
using DalsaNex.Core.Protocols;
using DalsaNex.Devices.DirectInput;
using DalsaNex.Infrastructure.DeviceWatcher;
using DalsaNex.Models;
using DalsaNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DalsaNex.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Created in the constructor and used only by RefreshDevices to enumerate devices.
        /// </summary>
        private readonly DeviceManager _deviceManager;
        /// <summary>
        /// Stores the automatic profile keyed by device instance GUID, and reads and writes the
        /// JSON files used by import and export.
        /// </summary>
        private readonly ProfileManager _profileManager;
        
        /// <summary>
        /// The single live connection. OnDeviceSelected replaces it on every device change, and it
        /// stays null when no device is selected or the device is not DirectInput. The polling-rate
        /// handler also reads it.
        /// </summary>
        private IHardwareTransport? _currentTransport;
        /// <summary>
        /// Set only while ImportProfile copies values, so Axis_PropertyChanged skips its save on
        /// every property change and a single save runs at the end.
        /// </summary>
        private bool _isUpdatingFromProfile;

        /// <summary>
        /// Active screen. Navigation commands, SelectDevice and RefreshDevices (when nothing is
        /// found) all write it.
        /// </summary>
        [ObservableProperty]
        private AppView currentView;

        [ObservableProperty]
        private bool isAdvancedMode;

        /// <summary>
        /// Starts true so the splash shows at launch. Only the one-shot timer started in the
        /// constructor clears it.
        /// </summary>
        [ObservableProperty]
        private bool isSplashScreenVisible = true;

        /// <summary>
        /// Acceso directo al gestor de localización para binding de la UI en los XAML (ej: Binding L.Dashboard).
        /// </summary>
        public LocalizationManager L => LocalizationManager.Instance;

        // === NOTIFICACIONES TIPO TOAST ===
        [ObservableProperty] private string? notificationMessage;
        /// <summary>
        /// Bound to toast visibility. ShowToast sets it, and only the toast timer's tick clears it.
        /// </summary>
        [ObservableProperty] private bool isNotificationVisible = false;

        /// <summary>
        /// One timer shared by all toasts. Its tick handler reads this field, so it must always
        /// point at the timer of the newest toast.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer? _toastTimer;

        /// <summary>
        /// Can be called from any thread, because the body runs synchronously on the WPF
        /// dispatcher. This class passes "Success", "Info", "Warning" or "Error" as the type.
        /// </summary>
        public void ShowToast(string message, string type = "Success")
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                NotificationMessage = message;
                this.NotificationType = type;
                IsNotificationVisible = true;

                // The old timer is stopped before it is replaced. Otherwise its pending tick would
                // hide the new message early and stop the new timer through the shared field.
                _toastTimer?.Stop();
                _toastTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(3)
                };
                // The handler hides the toast and stops the timer, so each toast hides once, three
                // seconds after it was shown.
                _toastTimer.Tick += (s, e) =>
                {
                    IsNotificationVisible = false;
                    _toastTimer?.Stop();
                };
                _toastTimer.Start();
            });
        }

        // === DISPOSITIVOS Y EJES ===
        [ObservableProperty]
        private ObservableCollection<DeviceDescriptor> devices = new();

        /// <summary>
        /// Toast style key, set together with the message in ShowToast.
        /// </summary>
        [ObservableProperty]
        private string notificationType = "Success";

        [ObservableProperty]
        private ObservableCollection<AxisInfo> currentAxes = new();

        /// <summary>
        /// Axis shown in the detail panel. Only SelectAxis sets it.
        /// </summary>
        [ObservableProperty]
        private AxisInfo? selectedAxis;

        /// <summary>
        /// Generates SelectAxisCommand. A null argument is ignored. IsSelected is compared by
        /// reference, so exactly one axis in the list is highlighted.
        /// </summary>
        [RelayCommand]
        private void SelectAxis(AxisInfo axis)
        {
            if (axis == null) return;
            SelectedAxis = axis;
            
            // Feedback visual: resaltar el elemento seleccionado
            foreach (var a in CurrentAxes)
            {
                a.IsSelected = (a == axis);
            }
        }

        /// <summary>
        /// Written by hand instead of with [ObservableProperty], so the setter can start the
        /// connection logic right after the change notification.
        /// </summary>
        private DeviceDescriptor? _selectedDevice;
        public DeviceDescriptor? SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // SetProperty returns false when the new value equals the current one. Setting the
                // same device again therefore neither reconnects nor rebuilds the axes.
                if (SetProperty(ref _selectedDevice, value))
                {
                    OnDeviceSelected(value);
                }
            }
        }

        // Agrupados por categorías para el sidebar
        public IEnumerable<IGrouping<DeviceCategory, DeviceDescriptor>> GroupedDevices =>
            Devices.GroupBy(d => d.Category);

        // Lista de idiomas disponibles
        [ObservableProperty]
        private string selectedLanguage = "Español";

        /// <summary>
        /// An empty value is ignored. Raising PropertyChanged for L makes every XAML binding that
        /// goes through L read its strings again in the new language.
        /// </summary>
        partial void OnSelectedLanguageChanged(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                LocalizationManager.Instance.CurrentLanguage = value;
                OnPropertyChanged(nameof(L));
            }
        }

        /// <summary>
        /// Display names passed to LocalizationManager.CurrentLanguage when chosen. Each must match
        /// a language that the manager recognises.
        /// </summary>
        public ObservableCollection<string> AvailableLanguages { get; } = new()
        {
            "Español",
            "English",
            "Português"
        };

        // Tasa de Polling
        [ObservableProperty]
        private string selectedPollingRate = "1000 Hz (Máximo Rendimiento)";

        /// <summary>
        /// Each entry must begin with an integer followed by a space, because PollingIntervalMs
        /// parses the first space-separated token.
        /// </summary>
        public ObservableCollection<string> AvailablePollingRates { get; } = new()
        {
            "1000 Hz (Máximo Rendimiento)",
            "500 Hz (Equilibrado)",
            "250 Hz (Bajo Consumo)"
        };

        // Intervalo de lectura en ms según la tasa elegida (1000 Hz → 1 ms)
        private int PollingIntervalMs => 1000 / int.Parse(SelectedPollingRate.Split(' ')[0]);

        /// <summary>
        /// Example: "500 Hz (Equilibrado)" splits to "500", and 1000 / 500 = 2 ms, while 250 Hz
        /// gives 4 ms. Only a live DirectInput transport is updated here; a new transport reads the
        /// value when OnDeviceSelected creates it.
        /// </summary>
        partial void OnSelectedPollingRateChanged(string value)
        {
            if (_currentTransport is DirectInputTransport diTransport) diTransport.PollingIntervalMs = PollingIntervalMs;
        }

        // Reporte de Errores (Bug Report)
        [ObservableProperty]
        private string bugReportText = string.Empty;

        /// <summary>
        /// A computed property with no automatic notification, so RefreshDevices raises its change
        /// by hand.
        /// </summary>
        public bool HasDevices => this.Devices.Count > 0;

        /// <summary>
        /// Both managers are created first, because the refresh just below can select a device,
        /// which loads profiles and connects right away.
        /// </summary>
        public MainViewModel()
        {
            _deviceManager = new DeviceManager();
            _profileManager = new ProfileManager();
            
            // Runs RefreshDevices synchronously, so a device may already be connected and polling
            // before the view and the splash timer are set up.
            RefreshDevicesCommand.Execute(null);
            
            // Iniciar la vista en el Dashboard
            CurrentView = AppView.Dashboard;

            // Ocultar Splash Screen tras 1.6 segundos
            var splashTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1600)
            };
            // One-shot timer: the tick hides the splash and stops the timer so it does not fire
            // again.
            splashTimer.Tick += (s, e) =>
            {
                IsSplashScreenVisible = false;
                splashTimer.Stop();
            };
            splashTimer.Start();
        }

        // === COMANDOS ===

        [RelayCommand]
        private void RefreshDevices()
        {
            // The existing Devices collection is cleared and refilled rather than replaced, so
            // bindings that hold that instance keep working.
            var detected = _deviceManager.GetAllDevices();
            Devices.Clear();
            foreach (var d in detected)
            {
                Devices.Add(d);
            }

            if (Devices.Count > 0)
            {
                // Seleccionar por defecto un dispositivo DirectInput propio o, si no hay, cualquier DirectInput conectado,
                // para que la app siempre lo muestre listo en el Dashboard de inmediato
                var preferred = Devices.FirstOrDefault(d => d.IsObviRoDevice && d is DirectInputDeviceDescriptor) 
                                ?? Devices.FirstOrDefault(d => d is DirectInputDeviceDescriptor)
                                ?? Devices[0];
                // Preference order: the flagged DirectInput device, then any DirectInput device,
                // then the first entry. If the chosen descriptor equals the current one, the
                // setter does not reconnect.
                SelectedDevice = preferred;
            }
            else
            {
                // When SelectedDevice was already null the setter does nothing, so the axes and
                // the view are cleared explicitly here as well.
                SelectedDevice = null;
                CurrentAxes.Clear();
                CurrentView = AppView.Dashboard;
            }
            
            // GroupedDevices and HasDevices are derived from Devices and have no notifications of
            // their own, so both are raised after every refresh.
            OnPropertyChanged(nameof(GroupedDevices));
            OnPropertyChanged(nameof(HasDevices));
        }

        /// <summary>
        /// Runs after every real change of SelectedDevice. Only DirectInput descriptors get a
        /// transport and axes. Any other type, or a failed Connect, leaves the axis list empty with
        /// no message, and an exception shows a message box.
        /// </summary>
        private void OnDeviceSelected(DeviceDescriptor? device)
        {
            // Desconectar transporte actual si existe
            if (_currentTransport != null)
            {
                // The handler is removed before Disconnect, so a late state event from the old
                // device cannot write into the axes of the new one.
                _currentTransport.OnStateUpdated -= Transport_OnStateUpdated;
                _currentTransport.Disconnect();
                _currentTransport = null;
            }

            CurrentAxes.Clear();

            if (device == null) return;

            try
            {
                if (device is DirectInputDeviceDescriptor diDevice)
                {
                    // The interval is taken from the current rate at creation, and the handler is
                    // attached before Connect, so no update after connection is missed.
                    _currentTransport = new DirectInputTransport { PollingIntervalMs = PollingIntervalMs };
                    _currentTransport.OnStateUpdated += Transport_OnStateUpdated;
                    
                    // When Connect returns false, no axes are built and polling never starts.
                    if (_currentTransport.Connect(diDevice.InstanceGuid))
                    {
                        var diTransport = (DirectInputTransport)_currentTransport;
                        var availableNames = diTransport.GetAvailableInputs();
                        var ranges = diTransport.GetInputRanges();
                        var hardwareNames = diTransport.GetHardwareNames();

                        // Leer calibración bidireccional desde el Registro de Windows
                        ushort vid = 0;
                        ushort pid = 0;
                        // VID and PID are hexadecimal strings; for example "1A2B" gives 6699. If
                        // parsing fails, both stay 0 and the registry read goes ahead with those
                        // values.
                        try
                        {
                            vid = Convert.ToUInt16(diDevice.Vid, 16);
                            pid = Convert.ToUInt16(diDevice.Pid, 16);
                        }
                        catch { }

                        // Returns calibration keyed by physical axis index, which NameToAxisIndex
                        // produces from an input name.
                        var registryCalibration = DirectInputCalibrator.ReadDeviceCalibration(vid, pid, diDevice.InstanceGuid);

                        foreach (var name in availableNames)
                        {
                            // A negative index means the name has no physical axis. Such an axis
                            // never takes registry values, both here and in the calibration
                            // commands.
                            int physicalIndex = DirectInputCalibrator.NameToAxisIndex(name);
                            // Empty when DirectInput gives no hardware name, which leaves role
                            // inference to the axis and device names.
                            string hw = hardwareNames.TryGetValue(name, out var h) ? h : string.Empty;

                            var axisInfo = new AxisInfo
                            {
                                Name = name,
                                AxisIndex = physicalIndex,
                                HardwareName = hw
                            };

                            // Rango lógico reportado por DirectInput
                            if (ranges.TryGetValue(name, out var logRange))
                            {
                                // Logical range as reported by DirectInput for this input. It is
                                // also the fallback calibration when the registry has nothing for
                                // the axis.
                                axisInfo.LogicalMin = logRange.Min;
                                axisInfo.LogicalMax = logRange.Max;
                            }
                            else
                            {
                                // Without a reported range, the full 16-bit span 0..65535 is
                                // assumed.
                                axisInfo.LogicalMin = 0;
                                axisInfo.LogicalMax = 65535;
                            }

                            // Si el eje está calibrado en Windows, usar esa calibración
                            if (physicalIndex >= 0 && registryCalibration.TryGetValue(physicalIndex, out var cal))
                            {
                                // Registry calibration wins over the logical range. Deadzone is
                                // only set in this branch and otherwise keeps the AxisInfo
                                // default.
                                axisInfo.Min = cal.Min;
                                axisInfo.Center = cal.Center;
                                axisInfo.Max = cal.Max;
                                axisInfo.Deadzone = cal.Deadzone;
                                axisInfo.IsCalibratedInWindows = true;
                            }
                            else
                            {
                                // Fallback al rango lógico de DirectInput
                                axisInfo.Min = axisInfo.LogicalMin;
                                axisInfo.Max = axisInfo.LogicalMax;
                                // Integer midpoint: 0 and 65535 give a Center of 32767.
                                axisInfo.Center = (axisInfo.LogicalMin + axisInfo.LogicalMax) / 2;
                                axisInfo.IsCalibratedInWindows = false;
                            }

                            // Inferir rol real por nombre de hardware/ejes e información del dispositivo
                            axisInfo.Role = DetermineInitialRole(name, hw, diDevice);

                            // Roles are inferred before the auto profile is applied, so a saved
                            // role can replace them afterwards.
                            CurrentAxes.Add(axisInfo);
                        }

                        // Fallback por si no hay ejes detectados
                        if (CurrentAxes.Count == 0)
                        {
                            // When no inputs are reported, two placeholder axes with a 0..4095
                            // range and center 2048 are added. They come before profile loading,
                            // so a saved profile can still override them by name.
                            CurrentAxes.Add(new AxisInfo { Name = "X", AxisIndex = 0, LogicalMin = 0, LogicalMax = 4095, Min = 0, Max = 4095, Center = 2048, Role = "Volante" });
                            CurrentAxes.Add(new AxisInfo { Name = "Y", AxisIndex = 1, LogicalMin = 0, LogicalMax = 4095, Min = 0, Max = 4095, Center = 2048, Role = "Acelerador" });
                        }

                        // Cargar perfil automático persistido por GUID
                        var autoProfileAxes = _profileManager.LoadAutoProfile(diDevice.InstanceGuid);
                        // A null result means no profile is stored for this GUID, and the values
                        // computed above stay. isWheelDevice uses a narrower name test than
                        // DetermineInitialRole.
                        if (autoProfileAxes != null)
                        {
                            bool isWheelDevice = (diDevice.Subtitle?.Contains("VOLANTE", StringComparison.OrdinalIgnoreCase) ?? false) ||
                                                 diDevice.Name.Contains("Wheel", StringComparison.OrdinalIgnoreCase) ||
                                                 diDevice.Name.Contains("G923", StringComparison.OrdinalIgnoreCase) ||
                                                 diDevice.Name.Contains("G29", StringComparison.OrdinalIgnoreCase);

                            foreach (var axis in CurrentAxes)
                            {
                                // Axes are matched by Name, and the first saved entry wins. Axes
                                // missing from the profile keep their registry or logical values.
                                var savedAxis = autoProfileAxes.FirstOrDefault(a => a.Name == axis.Name);
                                if (savedAxis != null)
                                {
                                    // Preservar roles asignados por el usuario (a menos que sea una forzadura erronea previa de variables)
                                    if (!string.IsNullOrEmpty(savedAxis.Role) && savedAxis.Role != "Generico")
                                    {
                                        // Si es un dispositivo restrictivo, como un volante real, evitar que se queden con roles corruptos guardados anteriormente
                                        if (isWheelDevice && axis.Name == "Y" && savedAxis.Role == "Volante") { }
                                        else if (isWheelDevice && (axis.Name == "RotationZ" || axis.Name == "Rz") && savedAxis.Role == "Freno de Mano") { }
                                        else
                                        {
                                            // A saved role replaces the inferred one unless it is
                                            // empty or "Generico". On wheel devices two pairs are
                                            // also dropped: Y saved as "Volante", and RotationZ or
                                            // Rz saved as "Freno de Mano".
                                            axis.Role = savedAxis.Role;
                                        }
                                    }

                                    // Calibration and response values are copied for every matched
                                    // axis, whatever the role filter decided, and they override
                                    // the registry values.
                                    axis.Min = savedAxis.Min;
                                    axis.Max = savedAxis.Max;
                                    axis.Center = savedAxis.Center;
                                    axis.Deadzone = savedAxis.Deadzone;
                                    axis.InnerDeadzone = savedAxis.InnerDeadzone;
                                    axis.OuterDeadzone = savedAxis.OuterDeadzone;
                                    axis.Response = savedAxis.Response;
                                    axis.Smoothing = savedAxis.Smoothing;
                                    axis.Inverted = savedAxis.Inverted;
                                }
                            }
                        }

                        // Curves are computed once from the final values. The save handler is
                        // attached only after all loading assignments, so building the list does
                        // not write the profile back.
                        foreach (var axis in CurrentAxes)
                        {
                            axis.UpdateCurvePoints();
                            axis.PropertyChanged += Axis_PropertyChanged;
                        }

                        // Seleccionar el primer eje por defecto
                        if (CurrentAxes.Count > 0)
                        {
                            // Called directly, not through the command, so the first axis is
                            // highlighted and shown before polling starts.
                            SelectAxis(CurrentAxes[0]);
                        }

                        // Polling starts last, once the axis list is complete, so the first state
                        // update finds every axis.
                        _currentTransport.StartPolling();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during connection or setup ends up here. Axes added before the
                // failure stay in the list.
                System.Windows.MessageBox.Show($"Error conectando al dispositivo: {ex.Message}", "Error de Conexion", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Raised by the transport with readings keyed by input name. InvokeAsync queues the work
        /// without blocking the caller. Axes whose Name is not a key in the state are left
        /// unchanged.
        /// </summary>
        private void Transport_OnStateUpdated(Dictionary<string, int> state)
        {
            // Despachar actualización de UI en hilo principal de WPF
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (var axis in CurrentAxes)
                {
                    if (state.TryGetValue(axis.Name, out int rawValue))
                    {
                        // MathProcessor.ProcessAxis runs only for axes that received a reading in
                        // this update, after RawValue has been assigned.
                        axis.RawValue = rawValue;
                        // Procesar matemática de ejes
                        MathProcessor.ProcessAxis(axis);
                    }
                }
            });
        }

        /// <summary>
        /// Every other property change on an axis (calibration, deadzones, role and so on) saves
        /// the whole axis list right away. Several assignments in a row therefore cause several
        /// saves.
        /// </summary>
        private void Axis_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // No guardar si estamos actualizando desde un perfil
            if (_isUpdatingFromProfile) return;

            // Ignorar cambios en propiedades que se actualizan en caliente durante el polling,
            // para no guardar el perfil con cada lectura
            if (e.PropertyName == nameof(AxisInfo.RawValue) ||
                e.PropertyName == nameof(AxisInfo.RawPercent) ||
                e.PropertyName == nameof(AxisInfo.NormalizedValue) ||
                e.PropertyName == nameof(AxisInfo.WindowsCalibratedPercent) ||
                e.PropertyName == nameof(AxisInfo.ProcessedValue) ||
                e.PropertyName == nameof(AxisInfo.CurvePoints) ||
                e.PropertyName == nameof(AxisInfo.LastRawProcessedValue) ||
                e.PropertyName == nameof(AxisInfo.ShowAdvanced))
            {
                // These properties change on every reading or on pure UI toggles. Saving on them
                // would write the profile at polling speed.
                return;
            }

            // Only DirectInput devices have a GUID-keyed auto profile. Changes on other devices
            // are not stored.
            if (SelectedDevice is DirectInputDeviceDescriptor diDevice)
            {
                _profileManager.SaveAutoProfile(diDevice.InstanceGuid, CurrentAxes);
            }
        }

        /// <summary>
        /// Builds one registry entry per axis that has a physical index. It prefers the stored
        /// AxisIndex and falls back to resolving the name. A VID or PID that fails to parse throws
        /// here and ends in the error toast.
        /// </summary>
        [RelayCommand]
        private void ApplyToWindows()
        {
            if (SelectedDevice is not DirectInputDeviceDescriptor diDevice)
            {
                MessageBox.Show("Esta funcion solo esta disponible para dispositivos DirectInput.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                ushort vid = Convert.ToUInt16(diDevice.Vid, 16);
                ushort pid = Convert.ToUInt16(diDevice.Pid, 16);

                var registryAxes = new List<AxisRegistryCalibration>();
                foreach (var axis in CurrentAxes)
                {
                    int index = axis.AxisIndex >= 0 ? axis.AxisIndex : DirectInputCalibrator.NameToAxisIndex(axis.Name);
                    if (index >= 0)
                    {
                        registryAxes.Add(new AxisRegistryCalibration
                        {
                            AxisIndex = index,
                            Min = axis.Min,
                            Center = axis.Center,
                            Max = axis.Max,
                            Deadzone = axis.Deadzone,
                            IsConfigured = true,
                            IsCentered = axis.IsCentered
                        });
                    }
                }

                // When no axis maps to a physical index, nothing is written to the registry.
                if (registryAxes.Count == 0)
                {
                    ShowToast("No hay ejes reconocidos para calibrar", "Warning");
                    return;
                }

                // SaveCalibration reports failure through its return value. Exceptions reach the
                // catch below.
                bool success = DirectInputCalibrator.SaveCalibration(vid, pid, diDevice.InstanceGuid, registryAxes);
                if (success)
                {
                    // Marcar como calibrado en Windows
                    foreach (var axis in CurrentAxes)
                    {
                        axis.IsCalibratedInWindows = true;
                    }

                    // Guardar perfil automático
                    _profileManager.SaveAutoProfile(diDevice.InstanceGuid, CurrentAxes);
                    // On success the profile was just saved with the calibrated flags, so that
                    // state is kept for the next session.
                    ShowToast("✔ Calibración guardada en Windows con éxito", "Success");
                }
                else
                {
                    ShowToast("Error escribiendo en el Registro de Windows", "Error");
                }
            }
            catch (Exception ex)
            {
                ShowToast($"Error aplicando calibración: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Does nothing for non-DirectInput devices. It clears the registry entry first, then
        /// resets each axis through its own ResetCommand, and finally saves the profile once more
        /// with the flags cleared.
        /// </summary>
        [RelayCommand]
        private void ResetWindowsCalibration()
        {
            if (SelectedDevice is not DirectInputDeviceDescriptor diDevice) return;

            try
            {
                ushort vid = Convert.ToUInt16(diDevice.Vid, 16);
                ushort pid = Convert.ToUInt16(diDevice.Pid, 16);

                DirectInputCalibrator.ResetDeviceCalibration(vid, pid, diDevice.InstanceGuid);

                // Restablecer ejes en la UI
                foreach (var axis in CurrentAxes)
                {
                    // These property changes also reach Axis_PropertyChanged and save as they
                    // happen, because _isUpdatingFromProfile is not set here.
                    axis.ResetCommand.Execute(null);
                    axis.IsCalibratedInWindows = false;
                }

                _profileManager.SaveAutoProfile(diDevice.InstanceGuid, CurrentAxes);
                ShowToast("Valores de fábrica restablecidos", "Info");
            }
            catch (Exception ex)
            {
                ShowToast($"Error restableciendo calibración: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Applies the same registry-or-logical-range rule as OnDeviceSelected to the existing
        /// axes. No explicit save is made; the property changes trigger the auto-profile save
        /// through Axis_PropertyChanged.
        /// </summary>
        [RelayCommand]
        private void ReloadFromWindows()
        {
            if (SelectedDevice is not DirectInputDeviceDescriptor diDevice) return;

            try
            {
                ushort vid = Convert.ToUInt16(diDevice.Vid, 16);
                ushort pid = Convert.ToUInt16(diDevice.Pid, 16);

                var registry = DirectInputCalibrator.ReadDeviceCalibration(vid, pid, diDevice.InstanceGuid);
                foreach (var axis in CurrentAxes)
                {
                    int index = axis.AxisIndex >= 0 ? axis.AxisIndex : DirectInputCalibrator.NameToAxisIndex(axis.Name);
                    if (index >= 0 && registry.TryGetValue(index, out var cal))
                    {
                        axis.Min = cal.Min;
                        axis.Center = cal.Center;
                        axis.Max = cal.Max;
                        axis.Deadzone = cal.Deadzone;
                        axis.IsCalibratedInWindows = true;
                    }
                    else
                    {
                        // Deadzone is left as it was when the registry has no entry for this axis.
                        axis.Min = axis.LogicalMin;
                        axis.Max = axis.LogicalMax;
                        // Integer midpoint of the logical range; for example 0 and 4095 give 2047.
                        axis.Center = (axis.LogicalMin + axis.LogicalMax) / 2;
                        axis.IsCalibratedInWindows = false;
                    }
                    // CurvePoints is excluded from the auto-save list, so recomputing it here does
                    // not cause another save.
                    axis.UpdateCurvePoints();
                }
                ShowToast("Valores recargados desde el Registro de Windows", "Info");
            }
            catch (Exception ex)
            {
                ShowToast($"Error leyendo calibración: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Needs a selected device only for the suggested file name. The current axes are written
        /// through ProfileManager, and cancelling the dialog does nothing.
        /// </summary>
        [RelayCommand]
        private void ExportProfile()
        {
            if (SelectedDevice == null) return;

            var dialog = new SaveFileDialog
            {
                Title = "Exportar Perfil de Dispositivo",
                FileName = $"{SelectedDevice.Name}_Perfil",
                DefaultExt = ".json",
                Filter = "Archivos JSON (*.json)|*.json"
            };

            if (dialog.ShowDialog() == true)
            {
                _profileManager.ExportProfile(dialog.FileName, CurrentAxes);
            }
        }

        [RelayCommand]
        private void ImportProfile()
        {
            if (SelectedDevice == null) return;

            var dialog = new OpenFileDialog
            {
                Title = "Importar Perfil de Dispositivo",
                DefaultExt = ".json",
                Filter = "Archivos JSON (*.json)|*.json"
            };

            if (dialog.ShowDialog() == true)
            {
                var importedAxes = _profileManager.ImportProfile(dialog.FileName);
                if (importedAxes != null)
                {
                    // Suppresses the auto-save handler during the copy, so one save follows
                    // instead of one per property.
                    _isUpdatingFromProfile = true;

                    foreach (var axis in CurrentAxes)
                    {
                        var saved = importedAxes.FirstOrDefault(a => a.Name == axis.Name);
                        if (saved != null)
                        {
                            axis.Min = saved.Min;
                            axis.Max = saved.Max;
                            axis.Center = saved.Center;
                            axis.Deadzone = saved.Deadzone;
                            axis.InnerDeadzone = saved.InnerDeadzone;
                            axis.OuterDeadzone = saved.OuterDeadzone;
                            axis.Response = saved.Response;
                            axis.Smoothing = saved.Smoothing;
                            axis.Inverted = saved.Inverted;
                            if (!string.IsNullOrEmpty(saved.Role) && saved.Role != "Generico")
                            {
                                axis.Role = saved.Role;
                            }
                        }
                    }

                    // Cleared before the explicit save below, so later user edits save again as
                    // usual.
                    _isUpdatingFromProfile = false;

                    // Guardar auto después de importar
                    if (SelectedDevice is DirectInputDeviceDescriptor diDevice)
                    {
                        // Persists the imported values under the device GUID, so the next
                        // connection loads them.
                        _profileManager.SaveAutoProfile(diDevice.InstanceGuid, CurrentAxes);
                    }
                }
            }
        }

        /// <summary>
        /// An ExternalDeviceDescriptor whose ConfigType is one of the two values checked below
        /// launches an external target and returns without changing the selection. Every other
        /// descriptor becomes SelectedDevice, which connects it, and the Calibration view opens.
        /// </summary>
        [RelayCommand]
        private void SelectDevice(DeviceDescriptor? device)
        {
            if (device == null) return;

            if (device is ExternalDeviceDescriptor ext)
            {
                if (ext.ConfigType == "VIA")
                {
                    try
                    {
                        // An empty ActionUrl falls back to a fixed web address. UseShellExecute
                        // lets the shell open the URL in the default browser.
                        var psi = new ProcessStartInfo
                        {
                            FileName = string.IsNullOrEmpty(ext.ActionUrl) ? "https://usevia.app" : ext.ActionUrl,
                            UseShellExecute = true
                        };
                        Process.Start(psi);
                        ShowToast("Abriendo VIA Web Configurator en el navegador...", "Info");
                    }
                    catch (Exception ex)
                    {
                        ShowToast($"Error abriendo VIA: {ex.Message}", "Error");
                    }
                    return;
                }
                else if (ext.ConfigType == "SimHub")
                {
                    try
                    {
                        // Launches the configured local executable when the path exists; otherwise
                        // it opens a fixed web page.
                        if (!string.IsNullOrEmpty(ext.AppPath) && File.Exists(ext.AppPath))
                        {
                            var psi = new ProcessStartInfo
                            {
                                FileName = ext.AppPath,
                                UseShellExecute = true
                            };
                            Process.Start(psi);
                            ShowToast("Iniciando SimHub para telemetría iFlag...", "Success");
                        }
                        else
                        {
                            var psi = new ProcessStartInfo
                            {
                                FileName = "https://www.simhubdash.com",
                                UseShellExecute = true
                            };
                            Process.Start(psi);
                            ShowToast("Abriendo página oficial de SimHub...", "Info");
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowToast($"Error iniciando SimHub: {ex.Message}", "Error");
                    }
                    return;
                }
            }

            // The setter connects the device before the view switches, so the Calibration screen
            // opens with its axes already built.
            SelectedDevice = device;
            CurrentView = AppView.Calibration;
        }

        [RelayCommand]
        private void SetSimpleMode()
        {
            IsAdvancedMode = false;
        }

        [RelayCommand]
        private void SetAdvancedMode()
        {
            IsAdvancedMode = true;
        }

        /// <summary>
        /// Flips the flag that the simple and advanced commands set explicitly.
        /// </summary>
        [RelayCommand]
        private void ToggleAdvancedMode()
        {
            IsAdvancedMode = !IsAdvancedMode;
        }

        [RelayCommand]
        private void NavigateToTutorial()
        {
            CurrentView = AppView.Tutorial;
        }

        /// <summary>
        /// Keeps the current selection when there is one. Otherwise it picks the flagged device or
        /// the first entry, without the DirectInput preference used by RefreshDevices. With no
        /// devices it goes back to the Dashboard.
        /// </summary>
        [RelayCommand]
        private void StartCalibrationFromTutorial()
        {
            if (SelectedDevice != null)
            {
                CurrentView = AppView.Calibration;
            }
            else if (Devices.Count > 0)
            {
                SelectedDevice = Devices.FirstOrDefault(d => d.IsObviRoDevice) ?? Devices[0];
                CurrentView = AppView.Calibration;
            }
            else
            {
                // Si no hay dispositivos detectados, mostrar aviso en dashboard
                CurrentView = AppView.Dashboard;
            }
        }

        [RelayCommand]
        private void NavigateToDashboard()
        {
            CurrentView = AppView.Dashboard;
        }

        [RelayCommand]
        private void NavigateToSettings()
        {
            CurrentView = AppView.Settings;
        }

        /// <summary>
        /// Goes through SelectedLanguage so OnSelectedLanguageChanged applies the language. The
        /// toast shows even when the language is unchanged.
        /// </summary>
        [RelayCommand]
        private void ChangeLanguage(string lang)
        {
            SelectedLanguage = lang;
            ShowToast($"✔ Idioma seleccionado: {lang}", "Success");
        }

        /// <summary>
        /// Builds a plain-text report of the device list and the active axes and puts it on the
        /// clipboard. Clipboard errors end in the error toast.
        /// </summary>
        [RelayCommand]
        private void CopyDiagnostics()
        {
            try
            {
                var diag = new StringBuilder();
                diag.AppendLine("=== REPORTE DE DIAGNÓSTICO OBVIRO CONTROL ===");
                diag.AppendLine($"Fecha: {DateTime.Now}");
                // ToString(3) keeps major.minor.build. The literal is used only when the assembly
                // has no version.
                var v = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.1";
                diag.AppendLine($"Versión Suite: v{v} (x64)");
                diag.AppendLine($"Dispositivos Detectados: {Devices.Count}");
                
                foreach (var dev in Devices)
                {
                    diag.AppendLine($"- {dev.Name} (VID: {dev.Vid}, PID: {dev.Pid}, Tipo: {dev.ProtocolName})");
                }

                if (SelectedDevice != null)
                {
                    diag.AppendLine($"Dispositivo Activo: {SelectedDevice.Name}");
                    diag.AppendLine($"Ejes ({CurrentAxes.Count}):");
                    foreach (var axis in CurrentAxes)
                    {
                        diag.AppendLine($"  * {axis.Name} ({axis.DisplayTitle}): Raw={axis.RawValue}, Min={axis.Min}, Ctr={axis.Center}, Max={axis.Max}, Deadzone={axis.Deadzone}%, WinCalibrated={axis.IsCalibratedInWindows}");
                    }
                }
                diag.AppendLine("================================================");

                Clipboard.SetText(diag.ToString());
                ShowToast("✔ Diagnóstico copiado al portapapeles", "Success");
            }
            catch (Exception ex)
            {
                ShowToast($"Error copiando diagnóstico: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Opens a fixed web address. If the launch throws, a toast shows the address as text
        /// instead.
        /// </summary>
        [RelayCommand]
        private void ReportError()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "https://obviro.example",
                    UseShellExecute = true
                };
                Process.Start(psi);
                ShowToast("Abriendo obviro.example en el navegador...", "Info");
            }
            catch
            {
                ShowToast("Sitio web: obviro.example", "Info");
            }
        }

        /// <summary>
        /// Any network error, timeout, failed status, malformed JSON, missing "version" or
        /// unparsable version ends in the same "up to date" toast. The prompt appears only when the
        /// remote version is strictly greater.
        /// </summary>
        [RelayCommand]
        private async Task CheckUpdates()
        {
            ShowToast(L.CheckingUpdates, "Info");
            try
            {
                // Consulta al endpoint de versión
                using var client = new HttpClient();
                // Four-second limit. A timeout throws and falls into the catch at the end.
                client.Timeout = TimeSpan.FromSeconds(4);
                client.DefaultRequestHeaders.Add("User-Agent", "DalsaNex-App");

                string url = "https://obviro.example/version.json";
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    using var doc = JsonDocument.Parse(content);
                    
                    if (doc.RootElement.TryGetProperty("version", out var verEl))
                    {
                        string latest = verEl.GetString() ?? "1.0.1";
                        var current = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.1";

                        // Example: a remote "1.2.0" against a current "1.0.1" is newer and shows
                        // the prompt, while equal versions fall through to the toast.
                        if (Version.TryParse(latest, out var vLatest) && Version.TryParse(current, out var vCurrent) && vLatest > vCurrent)
                        {
                            // Obtener URL de descarga de forma segura y validar dominio
                            string downloadUrl = doc.RootElement.TryGetProperty("download_url", out var dlEl) 
                                ? (dlEl.GetString() ?? "https://obviro.example") 
                                : "https://obviro.example";

                            string safeUrl = "https://obviro.example"; // Default seguro
                            if (Uri.TryCreate(downloadUrl, UriKind.Absolute, out var parsedUri))
                            {
                                // The parsed URL is used only when it is absolute, uses http or
                                // https, and its host ends with one of the two listed suffixes.
                                // Any other value keeps the fixed default.
                                if ((parsedUri.Scheme == Uri.UriSchemeHttps || parsedUri.Scheme == Uri.UriSchemeHttp) &&
                                    (parsedUri.Host.EndsWith("obviro.example", StringComparison.OrdinalIgnoreCase) || 
                                     parsedUri.Host.EndsWith("github.com", StringComparison.OrdinalIgnoreCase)))
                                {
                                    safeUrl = parsedUri.ToString();
                                }
                            }

                            // The localized format string takes the remote version as {0}.
                            // Answering Yes opens the chosen URL.
                            var result = MessageBox.Show(string.Format(L.UpdateFoundMsg, latest), L.UpdateFoundTitle, MessageBoxButton.YesNo, MessageBoxImage.Information);
                            if (result == MessageBoxResult.Yes)
                            {
                                var psiUpdate = new ProcessStartInfo { FileName = safeUrl, UseShellExecute = true };
                                Process.Start(psiUpdate);
                            }
                            // Returns here so the "up to date" toast below is not shown after the
                            // prompt.
                            return;
                        }
                    }
                    // Reached when the JSON has no "version" property or the remote version is not
                    // newer.
                    ShowToast(L.AppUpToDate, "Success");
                }
                else
                {
                    ShowToast(L.AppUpToDate, "Success");
                }
            }
            catch
            {
                ShowToast(L.AppUpToDate, "Success");
            }
        }

        [RelayCommand]
        private void OpenWebsite()
        {
            try
            {
                // Launch failures are ignored without any message.
                var psi = new ProcessStartInfo { FileName = "https://obviro.example", UseShellExecute = true };
                Process.Start(psi);
            }
            catch {}
        }

        /// <summary>
        /// Returns a role name by priority: keywords in the hardware axis name, then the wheel,
        /// handbrake and pedal device tests, then "Generico". All comparisons are lower-case
        /// invariant substring matches.
        /// </summary>
        private static string DetermineInitialRole(string axisName, string hwName, DirectInputDeviceDescriptor diDevice)
        {
            // Null names become empty strings, so the Contains checks below never see null.
            string devName = (diDevice.Name ?? string.Empty).ToLowerInvariant();
            string subtitle = (diDevice.Subtitle ?? string.Empty).ToLowerInvariant();
            string hw = (hwName ?? string.Empty).ToLowerInvariant();

            // A device counts as a wheel when its subtitle or name contains any of the listed
            // substrings. This test comes before the handbrake and pedal tests.
            bool isWheel = subtitle.Contains("volante") ||
                           devName.Contains("wheel") || 
                           devName.Contains("volante") || 
                           devName.Contains("g29") || 
                           devName.Contains("g920") || 
                           devName.Contains("g923") || 
                           devName.Contains("g27") || 
                           devName.Contains("g25") || 
                           devName.Contains("t300") || 
                           devName.Contains("t-gt") || 
                           devName.Contains("t248") || 
                           devName.Contains("fanatec") || 
                           devName.Contains("moza") || 
                           devName.Contains("simagic");

            bool isHandBrake = subtitle.Contains("freno de mano") ||
                               devName.Contains("antabrake") || 
                               devName.Contains("handbrake") || 
                               devName.Contains("freno de mano");

            // Besides pedal names, an "adaptador" subtitle also counts as pedals.
            bool isPedals = subtitle.Contains("pedal") || subtitle.Contains("adaptador") ||
                            devName.Contains("pedal") || 
                            devName.Contains("load cell");

            // PRIORIDAD 1: Semántica de hardware (reportado por DirectX)
            if (hw.Contains("wheel") || hw.Contains("volante") || hw.Contains("steering") || hw.Contains("direcci"))
                return "Volante";
            if (hw.Contains("accel") || hw.Contains("acel") || hw.Contains("throttle") || hw.Contains("gas"))
                return "Acelerador";
            // Checked before plain "brake"/"freno", because "handbrake" contains "brake"; a
            // hardware name "Handbrake" therefore gives "Freno de Mano", not "Freno".
            if (hw.Contains("handbrake") || hw.Contains("freno de mano") || hw.Contains("antabrake"))
                return "Freno de Mano";
            if (hw.Contains("brake") || hw.Contains("freno"))
                return "Freno";
            if (hw.Contains("clutch") || hw.Contains("embrague"))
                return "Embrague";

            // PRIORIDAD 2: Volantes
            if (isWheel)
            {
                // Fixed wheel layout. Example: on a wheel with no hardware hint, Rz becomes
                // "Freno" and Slider 0 becomes "Embrague".
                if (axisName == "X") return "Volante";
                if (axisName == "Y") return "Acelerador";
                if (axisName == "RotationZ" || axisName == "Rz") return "Freno";
                if (axisName == "Slider 0" || axisName == "Slider 1" || axisName == "RotationY" || axisName == "Ry") return "Embrague";
                return "Generico";
            }

            // PRIORIDAD 3: Freno de Mano
            if (isHandBrake)
            {
                // Every axis of a handbrake device gets the handbrake role, whatever its name.
                return "Freno de Mano";
            }

            // PRIORIDAD 4: Pedaleras
            if (isPedals)
            {
                // Pedal layout differs from the wheel layout. Z is the throttle, Rx or Y is the
                // brake, and Ry, X or Slider 0 is the clutch, so X on pedals gives "Embrague".
                if (axisName == "Z") return "Acelerador";
                if (axisName == "RotationX" || axisName == "Rx" || axisName == "Y") return "Freno";
                if (axisName == "RotationY" || axisName == "Ry" || axisName == "X" || axisName == "Slider 0") return "Embrague";
                return "Generico";
            }

            // No hardware hint and no recognised device type.
            return "Generico";
        }
    }
}
