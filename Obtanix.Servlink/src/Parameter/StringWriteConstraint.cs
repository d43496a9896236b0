/*
 * Accepts a written text only when it is not null and the string descriptor can parse it. It
 * offers no limit values, and its description shows the descriptor's maximum size.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>A text that fits the string's field on the device.</summary>
    internal sealed class StringWriteConstraint : IWriteConstraint
    {
        private readonly StringDescriptor _descriptor;

        public StringWriteConstraint(StringDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        public TextValue Minimum => null;

        public TextValue Maximum => null;

        public bool IsValid(TextValue value)
        {
            // Null is refused here, before the descriptor sees it.
            return value != null && _descriptor.CanParse(value);
        }

        public override string ToString()
        {
            return "Maximum length: " + _descriptor.MaxSize;
        }
    }
}
