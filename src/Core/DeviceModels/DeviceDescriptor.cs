/*
 * Abstract base for device descriptions, holding descriptive, category and connection fields.
 * Every string property starts as an empty string rather than null. Each concrete subclass must
 * supply its own ProtocolName.
 */
using System;

namespace DalsaNex.Core.DeviceModels
{
    public abstract class DeviceDescriptor
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Vid { get; set; } = string.Empty;
        public string Pid { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string DeviceTypeBadge { get; set; } = string.Empty;
        public string ActionButtonText { get; set; } = string.Empty;
        public string ConfigType { get; set; } = string.Empty;
        public DeviceCategory Category { get; set; }
        public bool IsObviRoDevice { get; set; }
        /// <summary>
        /// This is a plain settable flag, and nothing in this class updates it from a live
        /// connection.
        /// </summary>
        public bool IsConnected { get; set; }
        public abstract string ProtocolName { get; }
    }
}
