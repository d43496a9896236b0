/*
 * Describes a linear gradient, built from two colours or from a list of stops, that Json.NET can
 * save and restore. Only the fields marked JsonProperty are written, under the key names given
 * there. The private constructor lets the reader build an empty object before it fills those
 * fields. Cloning, equality and hashing all build on the stops held by the base class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Gradients
{
    /// <summary>
    /// A gradient along the line from StartPoint to EndPoint (in the unit square of the filled
    /// area).
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableLinearGradient : SerializableGradient
    {
        /// <summary>
        /// The JSON key, not the field name, sets the file format, so renaming the field still
        /// leaves old files readable.
        /// </summary>
        [JsonProperty("StartPoint")]
        private SerializablePoint _startPoint;

        [JsonProperty("EndPoint")]
        private SerializablePoint _endPoint;

        [JsonConstructor]
        private SerializableLinearGradient()
        {
        }

        public SerializableLinearGradient(SerializablePoint startPoint, SerializablePoint endPoint, SerializableColor primaryColor, SerializableColor secondaryColor)
            : base(primaryColor, secondaryColor)
        {
            _startPoint = startPoint;
            _endPoint = endPoint;
        }

        public SerializableLinearGradient(SerializablePoint startPoint, SerializablePoint endPoint, IEnumerable<KeyValuePair<double, SerializableColor>> gradientStops)
            : base(gradientStops)
        {
            _startPoint = startPoint;
            _endPoint = endPoint;
        }

        public SerializablePoint StartPoint => _startPoint;

        public SerializablePoint EndPoint => _endPoint;

        public override SerializableGradient Clone()
        {
            return new SerializableLinearGradient(_startPoint, _endPoint, GradientStops);
        }

        public override bool Equals(SerializableGradient other)
        {
            var linear = other as SerializableLinearGradient;
            // The type test comes first, so a radial or other gradient is never equal to a linear
            // one; the base stops are checked next, then both points.
            return linear != null && base.Equals(other) && _startPoint.Equals(linear._startPoint) && _endPoint.Equals(linear._endPoint);
        }

        /// <summary>
        /// Only the base's hash is used, so two gradients that differ only in their points hash
        /// alike and are told apart by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return "linear gradient";
        }
    }
}
