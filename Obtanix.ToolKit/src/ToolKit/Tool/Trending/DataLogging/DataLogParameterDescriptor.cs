using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// A parameter as it is exported or read back: name, descriptor, the label and units shown for
    /// it, and the type of its values.
    /// </summary>
    public class DataLogParameterDescriptor : IDataLogParameterDescriptor
    {
        private readonly Type _valueDataType;

        /// <param name="valueDataType">The type of the values when they are not the descriptor's own, as for a calculated plot.</param>
        public DataLogParameterDescriptor(ToolParameterName name, ParameterDescriptor descriptor, string label, string units, Type valueDataType = null)
        {
            Name = name;
            Descriptor = descriptor;
            Label = label;
            Units = units;
            _valueDataType = valueDataType;
        }

        public ToolParameterName Name { get; }

        public ParameterDescriptor Descriptor { get; }

        public string Label { get; }

        public string Units { get; }

        /// <summary>
        /// Enumerated integers count as Enum, as ParameterValueLog reports them; without a
        /// descriptor the values are doubles.
        /// </summary>
        public Type ValueDataType
        {
            get
            {
                if (_valueDataType != null)
                {
                    return _valueDataType;
                }
                if (Descriptor?.DataTypeDescriptor == null)
                {
                    return typeof(double);
                }
                return Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor
                    ? typeof(Enum)
                    : Descriptor.DataTypeDescriptor.PrimitiveType;
            }
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
