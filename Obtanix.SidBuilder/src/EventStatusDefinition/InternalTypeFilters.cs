namespace Obtanix.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// A Boolean parameter here is any 8-bit integer of either sign. Non-integer data types, and a
    /// null DataTypeDescriptor through the "as" cast, are rejected.
    /// </summary>
    internal class BooleanParameterDescriptorFilter : IParameterDescriptorFilter
    {
        public bool Allows(Obtanix.Sid.Descriptors.ParameterDescriptor paramDescriptor)
        {
            var integerDescriptor = paramDescriptor.DataTypeDescriptor as Obtanix.Sid.Descriptors.IntegerDescriptor;
            return integerDescriptor != null && integerDescriptor.Size == 8;
        }

        public string DescriptorTypeString
        {
            // Display name for the filter; it is not checked against the data type.
            get { return "Boolean"; }
        }
    }

    /// <summary>
    /// The <see cref="SignedInt32ParameterDescriptorFilter"/> class is an <see cref="IParameterDescriptorFilter"/>
    /// mode that allows for any <see cref="Obtanix.Sid.Descriptors.ParameterDescriptor"/> that has a size of 32 bits
    /// and that is signed.
    /// </summary>
    internal class SignedInt32ParameterDescriptorFilter : IParameterDescriptorFilter
    {
        /// <summary>
        /// Requires both 32 bits and signed, so an unsigned 32-bit integer fails this filter but
        /// passes Int32ParameterDescriptorFilter.
        /// </summary>
        public bool Allows(Obtanix.Sid.Descriptors.ParameterDescriptor paramDescriptor)
        {
            var integerDescriptor = paramDescriptor.DataTypeDescriptor as Obtanix.Sid.Descriptors.IntegerDescriptor;
            return integerDescriptor != null && integerDescriptor.Size == 32 && integerDescriptor.IsSigned;
        }

        public string DescriptorTypeString
        {
            get { return "Int32"; }
        }
    }

    /// <summary>
    /// The <see cref="Int32ParameterDescriptorFilter"/> class is an <see cref="IParameterDescriptorFilter"/>
    /// mode that allows for any <see cref="Obtanix.Sid.Descriptors.ParameterDescriptor"/> that has a size of 32 bits
    /// and can be signed or unsigned.
    /// </summary>
    internal class Int32ParameterDescriptorFilter : IParameterDescriptorFilter
    {
        /// <summary>
        /// Accepts any 32-bit integer regardless of sign.
        /// </summary>
        public bool Allows(Obtanix.Sid.Descriptors.ParameterDescriptor paramDescriptor)
        {
            Obtanix.Sid.Descriptors.IntegerDescriptor integerDescriptor = paramDescriptor.DataTypeDescriptor as Obtanix.Sid.Descriptors.IntegerDescriptor;
            return integerDescriptor != null && integerDescriptor.Size == 32;
        }

        public string DescriptorTypeString
        {
            get { return "Int32 or UInt32"; }
        }
    }

    /// <summary>
    /// The <see cref="IntegerParameterDescriptorFilter"/> is an <see cref="IParameterDescriptorFilter"/>
    /// mode that allows for any <see cref="Obtanix.Sid.Descriptors.ParameterDescriptor"/> that is cast/castable
    /// as an <see cref="Obtanix.Sid.Descriptors.IntegerDescriptor"/> object (i.e. signed/unsigned).
    /// </summary>
    internal class IntegerParameterDescriptorFilter : IParameterDescriptorFilter
    {
        /// <summary>
        /// Accepts any integer size or sign, so parameters accepted by the Boolean and 32-bit
        /// filters also pass.
        /// </summary>
        public bool Allows(Obtanix.Sid.Descriptors.ParameterDescriptor paramDescriptor)
        {
            return paramDescriptor.DataTypeDescriptor is Obtanix.Sid.Descriptors.IntegerDescriptor;
        }

        public string DescriptorTypeString
        {
            get { return "Signed or Unsigned Integer"; }
        }
    }
}
