/*
 * Models one controller axis for WPF binding: its calibration (Min, Center and Max inside
 * LogicalMin..LogicalMax), its processing settings and its live readings, exposed as observable
 * properties and relay commands. Role sets the title, the colour and whether the axis keeps its
 * own center. For an axis that is not centered, changing Min or Max re-derives Center as their
 * midpoint. Each change to Min, Max or Center rebuilds CurvePoints and passes the whole object to
 * OnCalibrationChanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;

namespace DalsaNex.Models
{
    public partial class AxisInfo : ObservableObject
    {
        public int AxisIndex { get; set; }

        [ObservableProperty] private string hardwareName = string.Empty;
        
        public string Name { get; set; } = string.Empty;
        
        /// <summary>
        /// Role drives DisplayTitle, RoleColor and IsCentered; OnRoleChanged raises their change
        /// notifications because they are computed and have no fields.
        /// </summary>
        [ObservableProperty] private string role = "Generico";
        
        public static readonly string[] AvailableRoles = { "Acelerador", "Freno", "Embrague", "Freno de Mano", "Volante", "Generico" };

        public string[] Roles => AvailableRoles;

        public string DisplayTitle
        {
            get
            {
                // Both spellings of the generic role, in any case, fall back to the axis name. For
                // example, Name "RotationZ" with Role "Generico" gives "Eje Rz".
                if (!string.IsNullOrEmpty(Role) && !Role.Equals("Generico", StringComparison.OrdinalIgnoreCase) && !Role.Equals("Genérico", StringComparison.OrdinalIgnoreCase))
                    return Role;
                
                string fallback = Name switch
                {
                    "RotationX" => "Rx",
                    "RotationY" => "Ry",
                    "RotationZ" => "Rz",
                    "Slider 0" => "Slider 0",
                    "Slider 1" => "Slider 1",
                    _ => Name
                };
                return $"Eje {fallback}";
            }
        }

        /// <summary>
        /// A centered axis keeps a Center set by the user, while the pedal roles get Center forced
        /// to the Min/Max midpoint. Roles not listed here count as centered only when Name is "X".
        /// </summary>
        public bool IsCentered => Role switch
        {
            "Volante" => true,
            "Acelerador" or "Freno" or "Embrague" or "Freno de Mano" => false,
            _ => Name == "X"
        };

        public string RoleColor => Role switch
        {
            "Acelerador" => "#10B981",
            "Freno" => "#F43F5E",
            "Embrague" => "#06B6D4",
            "Freno de Mano" => "#F59E0B",
            "Volante" => "#8B5CF6",
            _ => "#64748B"
        };

        /// <summary>
        /// Fields marked JsonIgnore hold live readings or UI state, so they are left out of saved
        /// JSON; the calibration values are saved.
        /// </summary>
        [ObservableProperty] [property: JsonIgnore] private double rawPercent;
        [ObservableProperty] [property: JsonIgnore] private int rawValue;

        [ObservableProperty] private int logicalMin = 0;
        [ObservableProperty] private int logicalMax = 65535;

        [ObservableProperty] [property: JsonIgnore] private bool isCalibratedInWindows;

        [ObservableProperty] private int min = 0;
        [ObservableProperty] private int max = 65535;
        [ObservableProperty] private int center = 32768;

        [ObservableProperty] private double innerDeadzone = 0;
        [ObservableProperty] private double outerDeadzone = 0;

        [ObservableProperty] private double response = 1.0;

        [ObservableProperty] private bool inverted = false;
        [ObservableProperty] private double smoothing = 0;
        [ObservableProperty] [property: JsonIgnore] private double normalizedValue;

        [ObservableProperty] [property: JsonIgnore] private double windowsCalibratedPercent;
        [ObservableProperty] [property: JsonIgnore] private int windowsCalibratedValue;

        [ObservableProperty] [property: JsonIgnore] private double currentDotX = 0;
        [ObservableProperty] [property: JsonIgnore] private double currentDotY = 100;

        [ObservableProperty] private int deadzone = 0;
        [ObservableProperty] [property: JsonIgnore] private bool isSelected;
        
        [ObservableProperty] [property: JsonIgnore] private double processedValue;

        [ObservableProperty] [property: JsonIgnore] private PointCollection curvePoints = new PointCollection();
        [ObservableProperty] [property: JsonIgnore] private bool showAdvanced = false;

        public AxisInfo()
        {
            UpdateCurvePoints();
        }

        /// <summary>
        /// Builds a five-point polyline on a 0–100 scale: x is the calibration position as a
        /// percent of the logical range, and y is 100 at Min, 50 at Center and 0 at Max. With
        /// LogicalMin 0, LogicalMax 65535, Min 0, Center 32768 and Max 65535, the points are
        /// (0,100), (0,100), (≈50,50), (100,0), (100,0).
        /// </summary>
        public void UpdateCurvePoints()
        {
            PointCollection points = new PointCollection();
            // A range that is not set or is reversed falls back to an upper bound of 65535, and a
            // range of zero or less becomes 1 to avoid dividing by zero.
            double fullRange = (LogicalMax > LogicalMin ? LogicalMax : 65535) - LogicalMin;
            if (fullRange <= 0) fullRange = 1;

            double pMin = Math.Clamp((Min - LogicalMin) / fullRange * 100.0, 0, 100);
            double pCenter = Math.Clamp((Center - LogicalMin) / fullRange * 100.0, 0, 100);
            double pMax = Math.Clamp((Max - LogicalMin) / fullRange * 100.0, 0, 100);

            if (pMin <= pMax)
            {
                points.Add(new System.Windows.Point(0, 100));
                points.Add(new System.Windows.Point(pMin, 100));
                points.Add(new System.Windows.Point(pCenter, 50));
                points.Add(new System.Windows.Point(pMax, 0));
                points.Add(new System.Windows.Point(100, 0));
            }
            else
            {
                points.Add(new System.Windows.Point(0, 0));
                points.Add(new System.Windows.Point(pMax, 0));
                points.Add(new System.Windows.Point(pCenter, 50));
                points.Add(new System.Windows.Point(pMin, 100));
                points.Add(new System.Windows.Point(100, 100));
            }

            // Assigning a new collection, not editing the old one, makes the property raise its
            // change notification.
            CurvePoints = points;
        }

        [JsonIgnore]
        public Action<AxisInfo>? OnCalibrationChanged { get; set; }

        [RelayCommand]
        private void SetMin()
        {
            Min = RawValue;
            if (!IsCentered)
            {
                // Integer division truncates. Here the midpoint is set even when Max is not above
                // Min, a case the OnMinChanged hook skips.
                Center = Min + (Max - Min) / 2;
            }
        }

        [RelayCommand]
        private void SetCenter()
        {
            Center = RawValue;
        }

        [RelayCommand]
        private void SetMax()
        {
            Max = RawValue;
            if (!IsCentered)
            {
                Center = Min + (Max - Min) / 2;
            }
        }

        [RelayCommand]
        private void InvertAxis()
        {
            // Intercambiar Min y Max físicos
            int oldMin = Min;
            // Each assignment also runs the Min/Max change hooks, so OnCalibrationChanged fires
            // for each step of the swap as well as at the end.
            Min = Max;
            Max = oldMin;

            // Actualizar el estado de inversión lógico
            Inverted = Min > Max;
            
            if (!IsCentered)
            {
                // For example, swapping 0/65535 gives Min 65535 and Max 0. Center is then 65535 +
                // (-65535)/2 = 65535 − 32767 = 32768.
                Center = Min + (Max - Min) / 2;
            }

            UpdateCurvePoints();
            // Notificar el cambio
            OnCalibrationChanged?.Invoke(this);
        }


        [RelayCommand]
        private void Reset()
        {
            Min = LogicalMin;
            Max = LogicalMax > LogicalMin ? LogicalMax : 65535;
            // With the default range this gives (0 + 65535)/2 = 32767. Role is left unchanged.
            Center = (Min + Max) / 2;
            InnerDeadzone = 0;
            OuterDeadzone = 0;
            Response = 1.0;
            Inverted = false;
            Smoothing = 0;
            Deadzone = 0;
        }

        /// <summary>
        /// These step by 20 raw units and clamp at 0 and LogicalMax. Deadzone steps by 1 within
        /// 0..50.
        /// </summary>
        [RelayCommand] private void DecMin() => Min = Math.Max(0, Min - 20);
        [RelayCommand] private void IncMin() => Min = Math.Min(LogicalMax, Min + 20);
        [RelayCommand] private void DecCenter() => Center = Math.Max(0, Center - 20);
        [RelayCommand] private void IncCenter() => Center = Math.Min(LogicalMax, Center + 20);
        [RelayCommand] private void DecMax() => Max = Math.Max(0, Max - 20);
        [RelayCommand] private void IncMax() => Max = Math.Min(LogicalMax, Max + 20);
        [RelayCommand] private void DecDeadzone() => Deadzone = Math.Max(0, Deadzone - 1);
        [RelayCommand] private void IncDeadzone() => Deadzone = Math.Min(50, Deadzone + 1);
        [RelayCommand] private void SetRole(string newRole) => Role = newRole;
        [RelayCommand] private void ToggleAdvanced() => ShowAdvanced = !ShowAdvanced;

        [JsonIgnore]
        public double LastRawProcessedValue { get; set; } = -1;

        partial void OnRoleChanged(string value)
        {
            OnPropertyChanged(nameof(DisplayTitle));
            OnPropertyChanged(nameof(RoleColor));
            OnPropertyChanged(nameof(IsCentered));

            // Center is set before the curve is rebuilt so the curve shows the new midpoint.
            // Setting Center also runs OnCenterChanged, which rebuilds the curve and raises the
            // callback on its own.
            if (!IsCentered && Max > Min)
            {
                Center = Min + (Max - Min) / 2;
                OnPropertyChanged(nameof(Center));
            }
            UpdateCurvePoints();
        }

        partial void OnMinChanged(int value)
        {
            // The Max > Min guard leaves Center alone while the bounds are equal or reversed, as
            // in the middle of InvertAxis.
            if (!IsCentered && Max > Min)
            {
                Center = Min + (Max - Min) / 2;
                OnPropertyChanged(nameof(Center));
            }
            UpdateCurvePoints();
            OnCalibrationChanged?.Invoke(this);
        }

        partial void OnMaxChanged(int value)
        {
            if (!IsCentered && Max > Min)
            {
                Center = Min + (Max - Min) / 2;
                OnPropertyChanged(nameof(Center));
            }
            UpdateCurvePoints();
            OnCalibrationChanged?.Invoke(this);
        }

        partial void OnCenterChanged(int value)
        {
            UpdateCurvePoints();
            OnCalibrationChanged?.Invoke(this);
        }

        /// <summary>
        /// The curve does not use the deadzone, so only the callback is raised here.
        /// </summary>
        partial void OnInnerDeadzoneChanged(double value)
        {
            OnCalibrationChanged?.Invoke(this);
        }
    }
}
