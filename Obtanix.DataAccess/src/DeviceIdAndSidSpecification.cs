/*
 * A value key pairing a device id with a SID specification, compared part by part with ordinal
 * string equality.
 */
using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Key under which credentials are remembered: one device running one SID specification.
    /// Equal when both parts are equal.
    /// </summary>
    public sealed partial class DeviceIdAndSidSpecification : IEquatable<DeviceIdAndSidSpecification>
    {
        public DeviceIdAndSidSpecification(string deviceId, string sidSpecification)
        {
            // Null parts become empty strings, so a null id and an empty id give equal keys and
            // GetHashCode never meets null.
            DeviceId = deviceId ?? string.Empty;
            SidSpecification = sidSpecification ?? string.Empty;
        }

        public string DeviceId { get; }

        public string SidSpecification { get; }

        public bool Equals(DeviceIdAndSidSpecification other)
        {
            return other != null && DeviceId == other.DeviceId && SidSpecification == other.SidSpecification;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceIdAndSidSpecification);
        }

        public override int GetHashCode()
        {
            // The specification hash is multiplied by 31 so that swapped parts do not always give
            // the same hash.
            return DeviceId.GetHashCode() ^ (SidSpecification.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return DeviceId + " (" + SidSpecification + ")";
        }
    }
}
