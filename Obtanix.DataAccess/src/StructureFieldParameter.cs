/*
 * Exposes one field of a structure parameter through the basic-parameter machinery by giving it a
 * derived value cache tied to the structure. Reads take the field from the structure's current
 * value by position. Writes check the text against the field's data type, copy the structure's
 * elements with that one field replaced, and send the whole structure through the structure's own
 * write path.
 */
using System;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One field of a structure parameter, shown as a parameter of its own. Writing it writes the
    /// structure with only that field changed.
    /// </summary>
    public partial class StructureFieldParameter : BasicParameter
    {
        public StructureFieldParameter(ParameterDescriptor fieldDescriptor, StructureParameter structure, IParameterDocument parameterDocument)
            : base(new StructureFieldValueCache(fieldDescriptor, structure), fieldDescriptor, parameterDocument)
        {
            Structure = structure;
        }

        public StructureParameter Structure { get; }

        private sealed class StructureFieldValueCache : DerivedValueCache
        {
            private readonly ParameterDescriptor _descriptor;
            private readonly StructureParameter _structure;
            private readonly int _index;

            public StructureFieldValueCache(ParameterDescriptor descriptor, StructureParameter structure)
                : base(structure)
            {
                _descriptor = descriptor;
                _structure = structure;
                // The field's position in the structure's value is its position among the
                // descriptor's fields, matched by name; a name not among them makes construction
                // throw.
                _index = structure.Descriptor.FieldParameterDescriptors.ToList().FindIndex(field => field.Name.Equals(descriptor.Name));
                if (_index < 0)
                {
                    throw new ArgumentException(descriptor.Name + " is not a field of " + structure.Name + ".");
                }
            }

            public override IBasicParameterValueCache Clone()
            {
                // A new cache for the same field and structure; the index is found again by name
                // instead of being copied.
                return new StructureFieldValueCache(_descriptor, _structure);
            }

            protected override TextValue Extract()
            {
                var value = _structure.TextValue;
                // A value with fewer elements than the field's position gives null instead of
                // throwing.
                return _index < value.ElementCount ? value[_index] : null;
            }

            protected override TextValue Merge(TextValue value)
            {
                if (!_descriptor.DataTypeDescriptor.CanParse(value))
                {
                    throw new FormatException("'" + value + "' is not a valid value of " + _descriptor.Name + ".");
                }
                // The element array is cloned, so the structure's current value stays as it is
                // until the new whole value has been written.
                var elements = (TextValue[])_structure.TextValue.Elements.Clone();
                elements[_index] = value;
                return new TextValue(elements);
            }

            protected override void WriteSource(TextValue sourceValue, WriteFinishedDelegate writeFinished, object writeLock)
            {
                // Passes the caller's callback and lock on, so the field write is scheduled and
                // reported as a write of the whole structure.
                _structure.WriteValue(sourceValue, writeFinished, writeLock);
            }
        }
    }
}
