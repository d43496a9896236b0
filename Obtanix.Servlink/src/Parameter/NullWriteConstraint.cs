/*
 * Supplies the write constraint that accepts every value, null included, with no minimum, no
 * maximum and an empty description, all through one shared instance.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>No limit: every value may be written.</summary>
    internal sealed class NullWriteConstraint : IWriteConstraint
    {
        public static readonly NullWriteConstraint SINGLETON = new NullWriteConstraint();

        /// <summary>
        /// The private constructor keeps SINGLETON the only instance.
        /// </summary>
        private NullWriteConstraint()
        {
        }

        public TextValue Minimum => null;

        public TextValue Maximum => null;

        public bool IsValid(TextValue value)
        {
            return true;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
