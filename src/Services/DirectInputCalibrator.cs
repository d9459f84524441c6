/*
 * Reads, writes and clears per-axis joystick calibration in the current user's DirectInput
 * registry store. The store is keyed first by vendor/product id and then by a numbered Calibration
 * instance tied to a device GUID. Each public operation builds the device path with GetDeviceKey,
 * resolves the instance with FindCalibrationInstance, and then works under that instance's
 * Type\Axes subkey. That subkey holds one numbered subkey per axis, each with a 12-byte
 * Min/Center/Max value and an optional Deadzone DWORD. Save and reset end by calling
 * joyConfigChanged so settings are reloaded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DalsaNex.Services
{
    /// <summary>
    /// Registry-backed calibration data for a single axis.
    /// Populated from the DirectInput registry calibration store.
    /// </summary>
    public class AxisRegistryCalibration
    {
        /// <summary>
        /// Axis number, used as the name of the axis subkey under Type\Axes when saving.
        /// </summary>
        public int AxisIndex { get; set; }
        public int Min { get; set; }
        public int Center { get; set; }
        public int Max { get; set; }
        /// <summary>
        /// Percent, 0 to 50 when read; the registry holds this value times 100.
        /// </summary>
        public int Deadzone { get; set; }
        /// <summary>
        /// Set true only for axes read from the registry; SaveCalibration does not look at it.
        /// </summary>
        public bool IsConfigured { get; set; }
        /// <summary>
        /// When false, SaveCalibration ignores Center and writes the integer midpoint of Min and
        /// Max instead.
        /// </summary>
        public bool IsCentered { get; set; } = true;
    }

    /// <summary>
    /// Native DirectInput Hardware Calibrator & Matrix Saver.
    /// Directly communicates with Windows DirectInput8 Registry stores (CPL Game Controllers persistence engine).
    /// Writes low-level 12-byte Min/Center/Max structures and deadzone values.
    /// </summary>
    public static class DirectInputCalibrator
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; each method appends the VID/PID key and then Calibration
        /// plus the instance number.
        /// </summary>
        private const string BaseRegistryPath = @"System\CurrentControlSet\Control\MediaProperties\PrivateProperties\DirectInput";

        /// <summary>
        /// Notifies the system and applications to refresh controller configurations immediately.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "joyConfigChanged")]
        public static extern uint JoyConfigChanged(uint dwFlags);

        /// <summary>
        /// Accepts short and long aliases for the rotation and slider axes, and any unmatched or
        /// differently cased name gives -1. For example, "Rx" gives 3, and AxisIndexToName(3) gives
        /// "RotationX", so a round trip turns aliases into their long form.
        /// </summary>
        public static int NameToAxisIndex(string axisName)
        {
            return axisName switch
            {
                "X" => 0,
                "Y" => 1,
                "Z" => 2,
                "RotationX" or "Rx" => 3,
                "RotationY" or "Ry" => 4,
                "RotationZ" or "Rz" => 5,
                "Slider 0" or "Sliders0" or "Slider0" => 6,
                "Slider 1" or "Sliders1" or "Slider1" => 7,
                _ => -1
            };
        }

        /// <summary>
        /// Indices outside 0 to 7, negatives included, give a generic label such as "Axis 9".
        /// </summary>
        public static string AxisIndexToName(int index)
        {
            return index switch
            {
                0 => "X",
                1 => "Y",
                2 => "Z",
                3 => "RotationX",
                4 => "RotationY",
                5 => "RotationZ",
                6 => "Slider 0",
                7 => "Slider 1",
                _ => $"Axis {index}"
            };
        }

        /// <summary>
        /// Each result is offset / 4 for offsets 0 to 28, since the fields are 4 bytes apart;
        /// unaligned or larger offsets such as 2 or 32 give -1.
        /// </summary>
        public static int OffsetToAxisIndex(int offset)
        {
            return offset switch
            {
                0 => 0,    // X
                4 => 1,    // Y
                8 => 2,    // Z
                12 => 3,   // RotationX
                16 => 4,   // RotationY
                20 => 5,   // RotationZ
                24 => 6,   // Slider 0
                28 => 7,   // Slider 1
                _ => -1
            };
        }

        /// <summary>
        /// Builds the standard PID VID key string: "VID_0738&PID_A251"
        /// </summary>
        public static string GetDeviceKey(ushort vendorId, ushort productId)
        {
            // X4 pads to four uppercase hex digits, so vendor 0x12 and product 0xAB give
            // "VID_0012&PID_00AB".
            return $"VID_{vendorId:X4}&PID_{productId:X4}";
        }

        /// <summary>
        /// Scans `Calibration` subkeys to locate the instance whose GUID matches the active device.
        /// If not found, falls back to "0" or the first available instance, unless another controller's GUID holds it.
        /// </summary>
        private static string? FindCalibrationInstance(RegistryKey deviceKey, Guid deviceGuid)
        {
            using var calKey = deviceKey.OpenSubKey("Calibration");
            // A null result means there is no usable instance: SaveCalibration then creates one,
            // and the read and reset methods do nothing.
            if (calKey == null) return null;

            var subKeys = calKey.GetSubKeyNames();
            if (subKeys.Length == 0) return null;

            // Compared byte by byte with the stored value, so both sides use the Guid.ToByteArray
            // layout.
            byte[] guidBytes = deviceGuid.ToByteArray();

            // Search for exact GUID match
            foreach (var instanceKey in subKeys)
            {
                using var instKey = calKey.OpenSubKey(instanceKey);
                if (instKey == null) continue;

                // Values that are not binary, or not exactly 16 bytes, are left out of the match.
                var regGuid = instKey.GetValue("GUID") as byte[];
                if (regGuid != null && regGuid.Length == 16)
                {
                    bool match = true;
                    for (int i = 0; i < 16; i++)
                    {
                        if (regGuid[i] != guidBytes[i])
                        {
                            match = false;
                            break;
                        }
                    }
                    // The first match in subkey enumeration order wins.
                    if (match) return instanceKey;
                }
            }

            // Fallback: prefer instance "0" if it exists, otherwise pick the first available instance,
            // but never one that already belongs to another controller (a GUID that didn't match above)
            string fallback = Array.IndexOf(subKeys, "0") >= 0 ? "0" : subKeys[0];
            using var fallbackKey = calKey.OpenSubKey(fallback);
            // Example: with subkeys "1" and "2" and no "0", the method returns "1" only if "1" has
            // no 16-byte GUID; otherwise it returns null, even if "2" is free.
            return fallbackKey?.GetValue("GUID") is byte[] { Length: 16 } ? null : fallback;
        }

        /// <summary>
        /// Queries Calibration and Deadzone values from the HKCU DirectInput hardware profiles.
        /// </summary>
        public static Dictionary<int, AxisRegistryCalibration> ReadDeviceCalibration(ushort vendorId, ushort productId, Guid deviceGuid)
        {
            // Keyed by axis subkey number; axes without a usable Calibration value are absent
            // rather than present with IsConfigured false.
            var result = new Dictionary<int, AxisRegistryCalibration>();
            string deviceKeyPath = BaseRegistryPath + @"\" + GetDeviceKey(vendorId, productId);

            // Opened read-only. Each missing level returns the empty dictionary, and registry
            // exceptions are not caught here.
            using var deviceKey = Registry.CurrentUser.OpenSubKey(deviceKeyPath);
            if (deviceKey == null) return result;

            string? instanceKey = FindCalibrationInstance(deviceKey, deviceGuid);
            if (string.IsNullOrEmpty(instanceKey))
                return result;

            string axesPath = deviceKeyPath + @"\Calibration\" + instanceKey + @"\Type\Axes";
            using var axesKey = Registry.CurrentUser.OpenSubKey(axesPath);
            if (axesKey == null) return result;

            var axisNumbers = axesKey.GetSubKeyNames();
            foreach (var numStr in axisNumbers)
            {
                // Subkeys whose names are not integers are ignored.
                if (int.TryParse(numStr, out int axisIndex))
                {
                    using var axisKey = axesKey.OpenSubKey(numStr);
                    if (axisKey == null) continue;

                    var bytes = axisKey.GetValue("Calibration") as byte[];
                    // Only the first 12 bytes are read; shorter values skip the axis.
                    if (bytes != null && bytes.Length >= 12)
                    {
                        // Three Int32 fields at offsets 0, 4 and 8, in BitConverter's machine byte
                        // order, matching what SaveCalibration writes.
                        int min = BitConverter.ToInt32(bytes, 0);
                        int center = BitConverter.ToInt32(bytes, 4);
                        int max = BitConverter.ToInt32(bytes, 8);
                        
                        int deadzonePercent = 0;
                        var dzValue = axisKey.GetValue("Deadzone");
                        // A missing or non-DWORD Deadzone stays 0. Integer division truncates, so
                        // 1050 gives 10, 7000 gives 70 and is clamped to 50, and negative values
                        // clamp to 0.
                        if (dzValue is int dzInt)
                        {
                            // Windows HID registry stores deadzone as percent * 100 (e.g. 1000 = 10%)
                            deadzonePercent = Math.Clamp(dzInt / 100, 0, 50);
                        }

                        result[axisIndex] = new AxisRegistryCalibration
                        {
                            AxisIndex = axisIndex,
                            Min = min,
                            Center = center,
                            Max = max,
                            Deadzone = deadzonePercent,
                            IsConfigured = true
                        };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Commits calibration and deadzone values to the HKCU DirectInput hardware profiles.
        /// Broadcasts JoyConfigChanged so controller configurations refresh immediately.
        /// </summary>
        public static bool SaveCalibration(ushort vendorId, ushort productId, Guid deviceGuid, IEnumerable<AxisRegistryCalibration> axes)
        {
            try
            {
                string keyPath = BaseRegistryPath + @"\" + GetDeviceKey(vendorId, productId);
                // CreateSubKey opens the device key or creates it, so a device with no prior
                // profile can still be saved.
                using var deviceKey = Registry.CurrentUser.CreateSubKey(keyPath, true);
                if (deviceKey == null) return false;

                string? instanceKey = FindCalibrationInstance(deviceKey, deviceGuid);
                if (string.IsNullOrEmpty(instanceKey))
                {
                    // New instance: the first free number, so no other controller's instance is overwritten
                    using var calKey = deviceKey.OpenSubKey("Calibration");
                    var usedKeys = calKey?.GetSubKeyNames() ?? Array.Empty<string>();
                    // Example: existing instances "0", "1" and "3" give "2".
                    int next = 0;
                    while (Array.IndexOf(usedKeys, next.ToString()) >= 0) next++;
                    instanceKey = next.ToString();
                }

                string instancePath = keyPath + @"\Calibration\" + instanceKey;
                using var instKey = Registry.CurrentUser.CreateSubKey(instancePath, true);
                if (instKey == null) return false;

                // Written on every save; this is what lets later FindCalibrationInstance calls
                // match this instance to the device.
                instKey.SetValue("GUID", deviceGuid.ToByteArray(), RegistryValueKind.Binary);
                // A four-byte zero Joystick Id is written only when none exists, so an existing id
                // is kept.
                if (instKey.GetValue("Joystick Id") == null)
                    instKey.SetValue("Joystick Id", new byte[4], RegistryValueKind.Binary);

                string axesPath = instancePath + @"\Type\Axes";
                using var axesKey = Registry.CurrentUser.CreateSubKey(axesPath, true);
                if (axesKey == null) return false;

                // Only the axes passed in are written; subkeys of other axes stay as they are.
                foreach (var axis in axes)
                {
                    using var axisKey = axesKey.CreateSubKey(axis.AxisIndex.ToString(), true);
                    if (axisKey == null) continue;

                    int center = axis.Center;
                    // Example: Min 0 and Max 1023 give 0 + 1023 / 2 = 511 with integer division.
                    if (!axis.IsCentered)
                        center = axis.Min + ((axis.Max - axis.Min) / 2);

                    byte[] calibBytes = new byte[12];
                    BitConverter.GetBytes(axis.Min).CopyTo(calibBytes, 0);
                    BitConverter.GetBytes(center).CopyTo(calibBytes, 4);
                    BitConverter.GetBytes(axis.Max).CopyTo(calibBytes, 8);

                    axisKey.SetValue("Calibration", calibBytes, RegistryValueKind.Binary);

                    // Stored as percent times 100 without clamping, so 15 becomes 1500. A zero or
                    // negative deadzone deletes any existing value instead.
                    if (axis.Deadzone > 0)
                        axisKey.SetValue("Deadzone", axis.Deadzone * 100, RegistryValueKind.DWord);
                    else if (axisKey.GetValue("Deadzone") != null)
                        axisKey.DeleteValue("Deadzone", false);
                }

                // Runs only after every axis has been written, so listeners refresh against the
                // complete profile.
                JoyConfigChanged(0);
                return true;
            }
            catch
            {
                // Any exception, such as denied registry access, gives false; values written
                // before the exception stay in place.
                return false;
            }
        }

        /// <summary>
        /// Removes the stored per-axis calibration entries of the device instance.
        /// </summary>
        public static bool ResetDeviceCalibration(ushort vendorId, ushort productId, Guid deviceGuid)
        {
            try
            {
                string deviceKeyPath = BaseRegistryPath + @"\" + GetDeviceKey(vendorId, productId);
                // Opened writable because subkeys are deleted below it. A missing device counts as
                // already reset and returns true.
                using var deviceKey = Registry.CurrentUser.OpenSubKey(deviceKeyPath, true);
                if (deviceKey == null) return true;

                string? instanceKey = FindCalibrationInstance(deviceKey, deviceGuid);
                // Null also covers a fallback instance that holds another GUID, so that
                // controller's data is left alone.
                if (string.IsNullOrEmpty(instanceKey)) return true;

                string axesPath = deviceKeyPath + @"\Calibration\" + instanceKey + @"\Type\Axes";
                using var axesKey = Registry.CurrentUser.OpenSubKey(axesPath, true);
                if (axesKey != null)
                {
                    // Every axis subkey is removed, but the instance key keeps its GUID and
                    // Joystick Id, so a later save reuses the same instance.
                    foreach (var subKey in axesKey.GetSubKeyNames())
                        axesKey.DeleteSubKeyTree(subKey, false);
                }

                JoyConfigChanged(0);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
