/*
 * Presents a base parameter's value through the descriptor's expression. The nested cache reads by
 * evaluating the expression on the base's text value. It writes by inverse-evaluating the given
 * value and handing the result to the base parameter's WriteValue. Validity, restrictions, session
 * and update notifications all come from the base through DerivedValueCache.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A parameter computed from a base parameter by its descriptor's expression (scale and
    /// offset). Reading reads the base; writing writes the base with the inverse of the
    /// expression.
    /// </summary>
    public partial class ComputedParameter : BasicParameter
    {
        public ComputedParameter(ParameterDescriptor descriptor, IBasicParameter baseParameter, IParameterDocument parameterDocument)
            : base(new ComputedValueCache(descriptor, baseParameter), descriptor, parameterDocument)
        {
            BaseParameter = baseParameter;
        }

        public IBasicParameter BaseParameter { get; }

        private sealed class ComputedValueCache : DerivedValueCache
        {
            private readonly ParameterDescriptor _descriptor;
            private readonly IBasicParameter _base;

            public ComputedValueCache(ParameterDescriptor descriptor, IBasicParameter baseParameter)
                : base(baseParameter)
            {
                _descriptor = descriptor;
                _base = baseParameter;
            }

            public override IBasicParameterValueCache Clone()
            {
                // A new cache over the same descriptor and base, so the clone subscribes to the
                // base's updates on its own.
                return new ComputedValueCache(_descriptor, _base);
            }

            protected override TextValue Extract()
            {
                return _descriptor.ExpressionDescriptor.Evaluate(_base.TextValue);
            }

            protected override TextValue Merge(TextValue value)
            {
                // Inverse evaluation parses with the invariant culture and the base's data type; a
                // format, overflow or argument error here becomes a failed write in
                // DerivedValueCache.WriteValue.
                return _descriptor.ExpressionDescriptor.InverseEvaluate(value, CultureInfo.InvariantCulture, _base.Descriptor.DataTypeDescriptor);
            }

            protected override void WriteSource(TextValue sourceValue, WriteFinishedDelegate writeFinished, object writeLock)
            {
                _base.WriteValue(sourceValue, writeFinished, writeLock);
            }
        }
    }
}
