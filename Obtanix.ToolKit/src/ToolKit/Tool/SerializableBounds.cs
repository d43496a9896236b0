/*
 * A control's location and size as one value, serialized by Json.NET as the opt-in Location and
 * Size objects. Equality and hashing defer to SerializablePoint and SerializableSize, so NaN parts
 * compare as those types compare them.
 */
using System;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Location and size of a control together, as stored in the tool document.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct SerializableBounds : IEquatable<SerializableBounds>
    {
        public SerializableBounds(double x, double y, double width, double height)
            : this(new SerializablePoint(x, y), new SerializableSize(width, height))
        {
        }

        /// <summary>
        /// Json.NET builds the struct through this constructor, matching the location and size
        /// parameters to the Location and Size properties by name.
        /// </summary>
        [JsonConstructor]
        public SerializableBounds(SerializablePoint location, SerializableSize size)
        {
            Location = location;
            Size = size;
        }

        [JsonProperty("Location")]
        public SerializablePoint Location { get; set; }

        [JsonProperty("Size")]
        public SerializableSize Size { get; set; }

        public bool Equals(SerializableBounds other)
        {
            return Location.Equals(other.Location) && Size.Equals(other.Size);
        }

        public override bool Equals(object obj)
        {
            return obj is SerializableBounds other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The product binds before XOR, so this is (Location hash × 397) ^ Size hash.
            return Location.GetHashCode() * 397 ^ Size.GetHashCode();
        }

        public override string ToString()
        {
            // For example, location (10, 20) and size (100, 30) give "10, 20; 100, 30" in the
            // current culture.
            return Location + "; " + Size;
        }
    }
}
