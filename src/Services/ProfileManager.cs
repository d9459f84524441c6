/*
 * Keeps each device's axis list as indented JSON in a per-user application-data folder, one file
 * per device GUID. The automatic save and load swallow every exception. A failed save is therefore
 * silent, and a missing, unreadable or malformed file loads as null. Export writes to any chosen
 * path and lets I/O or serialization errors reach the caller, while import reports failure as
 * null.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;
using DalsaNex.Models;

namespace DalsaNex.Services
{
    public class ProfileManager
    {
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static readonly string AppDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
            "DalsaNex", 
            "Profiles");

        public ProfileManager()
        {
            // Created up front so the save methods can write without checking for the folder.
            if (!Directory.Exists(AppDataPath))
            {
                Directory.CreateDirectory(AppDataPath);
            }
        }

        public string GetProfilePath(Guid deviceId)
        {
            // Guid's default format gives a hyphenated name such as
            // 0f8fad5b-d9cb-469f-a165-70867728950e.json.
            return Path.Combine(AppDataPath, $"{deviceId}.json");
        }

        public void SaveAutoProfile(Guid deviceId, IEnumerable<AxisInfo> axes)
        {
            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(axes, options);
                // Overwrites any earlier profile for the same device.
                File.WriteAllText(GetProfilePath(deviceId), json);
            }
            catch { }
        }

        public List<AxisInfo>? LoadAutoProfile(Guid deviceId)
        {
            var path = GetProfilePath(deviceId);
            if (File.Exists(path))
            {
                try
                {
                    var json = File.ReadAllText(path);
                    // A file holding only JSON null also yields null, the same result as a
                    // failure.
                    return JsonSerializer.Deserialize<List<AxisInfo>>(json);
                }
                catch { }
            }
            return null;
        }

        public void ExportProfile(string filePath, IEnumerable<AxisInfo> axes)
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(axes, options);
            // Not wrapped in try, so callers must handle write failures themselves.
            File.WriteAllText(filePath, json);
        }

        public List<AxisInfo>? ImportProfile(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    var json = File.ReadAllText(filePath);
                    return JsonSerializer.Deserialize<List<AxisInfo>>(json);
                }
                catch { }
            }
            return null;
        }
    }
}
