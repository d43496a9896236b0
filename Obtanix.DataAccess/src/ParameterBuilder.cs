using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Builds the parameters of settings files and value stores: each holds its value itself,
    /// with no device behind it (see SettingValueCache and the other setting caches).
    /// </summary>
    public static partial class ParameterBuilder
    {
        /// <summary>A basic or array setting (by the descriptor's data type) with the value, or unvalued for null.</summary>
        /// <exception cref="ArgumentException">
        /// The descriptor refuses the value: its type or enumeration cannot parse it (or an element), it is outside
        /// the range, or an array value has another number of elements.
        /// </exception>
        public static IParameter CreateSettingParameter(ParameterDescriptor descriptor, IParameterDocument parameterDocument, TextValue value)
        {
            var arrayDescriptor = descriptor.DataTypeDescriptor as IArrayDescriptor;
            if (arrayDescriptor != null)
            {
                var array = new ArrayParameter(new SettingArrayValueCache(descriptor, value), descriptor, parameterDocument);
                if (value != null && value.ElementCount != arrayDescriptor.Size)
                {
                    throw new ArgumentException(descriptor.Name.DisplayName + " has " + arrayDescriptor.Size + " elements, not " + value.ElementCount + ".");
                }
                for (uint i = 0; value != null && i < value.ElementCount; i++)
                {
                    CheckValue(descriptor, arrayDescriptor.DataTypeDescriptor, array.GetWriteConstraint(i), value[(int)i]);
                }
                return array;
            }
            var basic = new BasicParameter(new SettingValueCache(descriptor, value), descriptor, parameterDocument);
            if (value != null)
            {
                CheckValue(descriptor, descriptor.DataTypeDescriptor, basic.WriteConstraint, value);
            }
            return basic;
        }

        private static void CheckValue(ParameterDescriptor descriptor, IDataTypeDescriptor dataType, IWriteConstraint constraint, TextValue value)
        {
            if (!constraint.IsValid(value))
            {
                throw new ArgumentException(dataType.CanParse(value)
                    ? value + " is out of range for " + descriptor.Name.DisplayName + " (" + constraint + ")."
                    : "'" + value + "' is not a valid " + dataType + " value for " + descriptor.Name.DisplayName + ".");
            }
        }

        public static BitFieldParameter CreateBitFieldParameter(ParameterDescriptor bitDescriptor, INumericParameter baseParameter)
        {
            return new BitFieldParameter(bitDescriptor, baseParameter);
        }

        /// <summary>A field of a structure the document holds; null when it does not hold that structure.</summary>
        public static IParameter CreateStructureFieldParameter(ParameterDescriptor fieldDescriptor, IParameterDocument parameterDocument)
        {
            var field = fieldDescriptor as StructureFieldParameterDescriptor;
            if (field == null)
            {
                return null;
            }
            var structure = parameterDocument.GetStructureParameter(field.BaseParameterName);
            return structure == null ? null : new StructureFieldParameter(fieldDescriptor, structure, parameterDocument);
        }

        /// <summary>
        /// A structure setting built from field values: each entry sets a field of the structure,
        /// or a bit field of one of its fields; fields without an entry keep their initial value.
        /// </summary>
        public static StructureParameter CreateStructureParameter(StructureParameterDescriptor descriptor, IDictionary<ParameterDescriptor, TextValue> fieldValues,
            ParameterWriteScheduler writeScheduler)
        {
            var fields = descriptor.FieldParameterDescriptors.ToList();
            var elements = new TextValue[fields.Count];
            if (descriptor.InitialValue != null)
            {
                Array.Copy(descriptor.InitialValue.Elements, elements, Math.Min(elements.Length, descriptor.InitialValue.ElementCount));
            }
            foreach (var entry in fieldValues.Where(e => !e.Key.IsBitField))
            {
                int index = fields.FindIndex(field => field.Name.Equals(entry.Key.Name));
                if (index >= 0)
                {
                    elements[index] = entry.Value;
                }
            }
            foreach (var entry in fieldValues.Where(e => e.Key.IsBitField))
            {
                int index = fields.FindIndex(field => field.Name.Equals(entry.Key.BitFieldBaseParameterName));
                if (index >= 0)
                {
                    ulong baseValue = elements[index] == null ? 0 : elements[index].AsULong();
                    elements[index] = new TextValue(BitFieldParameter.MergeBits(entry.Key, baseValue, entry.Value).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            var value = elements.Any(e => e == null) ? null : new TextValue(elements);
            return new StructureParameter(new StructureParameterValueCache(descriptor, value), descriptor, writeScheduler);
        }

        /// <summary>A lookup table holding the initial values of its arrays.</summary>
        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor descriptor, IParameterDocument parameterDocument)
        {
            var arrays = descriptor.IndexArrayDescriptors.Cast<ParameterDescriptor>()
                .Concat(new[] { descriptor.OutputArrayDescriptor })
                .Select(arrayDescriptor => (IArrayParameter)CreateSettingParameter(arrayDescriptor, parameterDocument, arrayDescriptor.InitialValue))
                .ToArray();
            return new LookupTableParameter(descriptor, new LookupTableValue(arrays));
        }

        /// <summary>A lookup table holding the values given, one per index array in order and one for the output.</summary>
        public static LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor descriptor, IParameterDocument parameterDocument,
            TextValue outputValue, IList<TextValue> indexValues)
        {
            var indexDescriptors = descriptor.IndexArrayDescriptors.Cast<ParameterDescriptor>().ToArray();
            if (indexValues.Count != indexDescriptors.Length)
            {
                throw new ArgumentException("Lookup table " + descriptor.Name + " has " + indexDescriptors.Length + " index arrays, not " + indexValues.Count + ".");
            }
            var arrays = new List<IArrayParameter>();
            for (int i = 0; i < indexDescriptors.Length; i++)
            {
                arrays.Add((IArrayParameter)CreateSettingParameter(indexDescriptors[i], parameterDocument, indexValues[i]));
            }
            arrays.Add((IArrayParameter)CreateSettingParameter(descriptor.OutputArrayDescriptor, parameterDocument, outputValue));
            return new LookupTableParameter(descriptor, new LookupTableValue(arrays.ToArray()));
        }

        /// <summary>A logic manager holding the descriptor's initial value; null when it has none.</summary>
        public static LogicManagerParameter CreateLogicManagerParameter(LogicManagerDescriptor descriptor, ParameterWriteScheduler writeScheduler)
        {
            if (descriptor.InitialValue == null)
            {
                return null;
            }
            return new LogicManagerParameter(new LogicManagerParameterValueCache(descriptor), descriptor, writeScheduler);
        }

        public static LogicManagerParameter CreateLogicManagerParameter(LogicManagerDescriptor descriptor, LogicManagerValue value, ParameterWriteScheduler writeScheduler)
        {
            return new LogicManagerParameter(new LogicManagerParameterValueCache(descriptor, value), descriptor, writeScheduler);
        }
    }
}
