/*
 * Picks the write constraint for a parameter descriptor: a string constraint for string types, a
 * range constraint when both Minimum and Maximum are set, and the shared null constraint
 * otherwise.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
	static class WriteConstraintBuilder
	{
		public static IWriteConstraint Build(ParameterDescriptor pd, IParameterDocument paramDocument)
		{
			// If descriptor is not present don't attempt to build
			if (pd == null) return NullWriteConstraint.SINGLETON;

			// String
			if (pd.DataTypeDescriptor is StringDescriptor) 
				return new StringWriteConstraint((StringDescriptor)pd.DataTypeDescriptor);

			var min = pd.Minimum;
			var max = pd.Maximum;
			// A single bound gives no constraint.
			if (min == null || max == null)
				// No Minimum/Maximum
				return NullWriteConstraint.SINGLETON;
			// Range
			return new RangeWriteConstraint(pd, paramDocument);
		}
	}
}
