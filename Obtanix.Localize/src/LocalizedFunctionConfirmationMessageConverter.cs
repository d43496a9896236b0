using System;
using System.Linq;

namespace Obtanix.Localize
{
    /// <summary>
    /// Limits property-grid editing so a confirmation message can only be made from its descriptor.
    /// </summary>
    internal class LocalizedFunctionConfirmationMessageConverter : LocalizedStringConverter
    {
        /// <summary>
        /// Returning false stops the grid from building a plain LocalizedString, which would lose
        /// the descriptor.
        /// </summary>
        public override bool GetCreateInstanceSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Create instance in the LocalizedStringPropertyDescriptor of the LocalizedStringCollectionConverter is not supported for Confirmation Messages
            return false;
        }

        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            // Convert from string in the LocalizedStringPropertyDescriptor of the LocalizedStringCollectionConverter is not supported for Confirmation Messages
            return false;
        }
    }
}
