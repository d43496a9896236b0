using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One end of a parameter's range: a constant, or the value of another parameter. Json.NET
    /// writes it by its fields: the text a property grid edits does not tell whether it is inclusive.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(RangeLimitDescriptorConverter))]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class RangeLimitDescriptor : IEquatable<RangeLimitDescriptor>
    {
        public RangeLimitDescriptor(bool inclusive, TextValue constantValue)
            : this(inclusive, constantValue, null)
        {
        }

        public RangeLimitDescriptor(bool inclusive, TextValue constantValue, ParameterName parameterName)
        {
            Inclusive = inclusive;
            ConstantValue = constantValue;
            ParameterName = parameterName;
        }

        public bool Inclusive { get; }

        public TextValue ConstantValue { get; }

        public ParameterName ParameterName { get; }

        public bool IsConstant => ConstantValue != null;

        public bool Equals(RangeLimitDescriptor other)
        {
            if (ReferenceEquals(other, null)) return false;
            return Inclusive == other.Inclusive && Equals(ConstantValue, other.ConstantValue) && Equals(ParameterName, other.ParameterName);
        }

        public override bool Equals(object obj) => Equals(obj as RangeLimitDescriptor);

        public override int GetHashCode() => (ConstantValue?.GetHashCode() ?? 0) ^ (ParameterName?.GetHashCode() ?? 0) ^ (Inclusive ? 1 : 0);

        public override string ToString() => IsConstant ? ConstantValue.AsString() : ParameterName?.DisplayName ?? string.Empty;
    }
}
