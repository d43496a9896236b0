/*
 * Abstract base that keeps gradient stops as an ordered list of offset and colour pairs,
 * serialized under "GradientStops". Subclasses supply Clone and the concrete kind. Two gradients
 * are equal only if they are the same concrete type and have the same stops in the same order. An
 * empty list gives Transparent for both primary and secondary colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Gradients
{
    /// <summary>
    /// A colour gradient as saved with a tool: its stops (offset 0..1 to colour), in order. The
    /// primary colour is that of the first stop, the secondary that of the last.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SerializableGradient : IEquatable<SerializableGradient>
    {
        /// <summary>
        /// The list is created at its declaration, so every constructor, including the
        /// parameterless one, starts with an empty list rather than null.
        /// </summary>
        [JsonProperty("GradientStops")]
        private List<KeyValuePair<double, SerializableColor>> _gradientStops = new List<KeyValuePair<double, SerializableColor>>();

        protected SerializableGradient()
        {
        }

        protected SerializableGradient(SerializableColor primaryColor, SerializableColor secondaryColor)
        {
            // Red and blue, for example, give the stops (0.0, red) and (1.0, blue).
            _gradientStops.Add(new KeyValuePair<double, SerializableColor>(0.0, primaryColor));
            _gradientStops.Add(new KeyValuePair<double, SerializableColor>(1.0, secondaryColor));
        }

        protected SerializableGradient(IEnumerable<KeyValuePair<double, SerializableColor>> gradientStops)
        {
            // Stops are kept in the order given, neither sorted nor range-checked. That order
            // decides the primary and secondary colours and affects equality.
            _gradientStops.AddRange(gradientStops);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public IReadOnlyList<KeyValuePair<double, SerializableColor>> GradientStops => _gradientStops;

        public SerializableColor PrimaryColor => _gradientStops.Count == 0 ? SerializableColor.Transparent : _gradientStops[0].Value;

        public SerializableColor SecondaryColor => _gradientStops.Count == 0 ? SerializableColor.Transparent : _gradientStops[_gradientStops.Count - 1].Value;

        public abstract SerializableGradient Clone();

        public virtual bool Equals(SerializableGradient other)
        {
            // The type check keeps gradients of different subclasses with identical stops unequal.
            // The counts are compared first because Zip stops at the shorter list. Offsets are
            // compared exactly with ==.
            return other != null && other.GetType() == GetType() && other._gradientStops.Count == _gradientStops.Count
                   && _gradientStops.Zip(other._gradientStops, (a, b) => a.Key == b.Key && Equals(a.Value, b.Value)).All(equal => equal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableGradient);
        }

        public override int GetHashCode()
        {
            // The hash starts from the type's hash. Because + binds tighter than ^, each stop
            // folds in as (hash * 31 + offset hash) ^ colour hash, and a null colour counts as 0.
            return _gradientStops.Aggregate(GetType().GetHashCode(), (hash, stop) => hash * 31 + stop.Key.GetHashCode() ^ (stop.Value?.GetHashCode() ?? 0));
        }
    }
}
