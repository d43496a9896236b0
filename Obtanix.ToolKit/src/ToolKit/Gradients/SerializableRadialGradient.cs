/*
 * Holds a radial gradient in a form Json.NET can save and restore. The four opted-in fields carry
 * the ellipse's radii, its centre and the point the colours start from, while the stops live in
 * the base class. Unlike the linear gradient, it can only be built from a stop list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Gradients
{
    /// <summary>
    /// A gradient from GradientOrigin out to the ellipse around Center with the two radii (in the
    /// unit square of the filled area).
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableRadialGradient : SerializableGradient
    {
        [JsonProperty("RadiusX")]
        private double _radiusX;

        [JsonProperty("RadiusY")]
        private double _radiusY;

        [JsonProperty("GradientOrigin")]
        private SerializablePoint _gradientOrigin;

        [JsonProperty("Center")]
        private SerializablePoint _center;

        /// <summary>
        /// Json.NET calls this private constructor and then sets the four fields from their keys.
        /// </summary>
        [JsonConstructor]
        private SerializableRadialGradient()
        {
        }

        public SerializableRadialGradient(double radiusX, double radiusY, SerializablePoint gradientOrigin, SerializablePoint center, IEnumerable<KeyValuePair<double, SerializableColor>> gradientStops)
            : base(gradientStops)
        {
            _radiusX = radiusX;
            _radiusY = radiusY;
            _gradientOrigin = gradientOrigin;
            _center = center;
        }

        public double RadiusX => _radiusX;

        public double RadiusY => _radiusY;

        public SerializablePoint GradientOrigin => _gradientOrigin;

        public SerializablePoint Center => _center;

        public override SerializableGradient Clone()
        {
            return new SerializableRadialGradient(_radiusX, _radiusY, _gradientOrigin, _center, GradientStops);
        }

        public override bool Equals(SerializableGradient other)
        {
            var radial = other as SerializableRadialGradient;
            // The radii are compared exactly as doubles, so 0.5 and 0.5000001 count as different
            // gradients; a linear gradient never matches here.
            return radial != null && base.Equals(other) && _radiusX == radial._radiusX && _radiusY == radial._radiusY
                   && _gradientOrigin.Equals(radial._gradientOrigin) && _center.Equals(radial._center);
        }

        /// <summary>
        /// Radii, origin and centre are left out of the hash, so gradients that differ only in
        /// geometry share a hash and rely on Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return "radial gradient";
        }
    }
}
