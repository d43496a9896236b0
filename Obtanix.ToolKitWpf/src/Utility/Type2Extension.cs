using System;
using System.Windows.Markup;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// Markup extension that is designed to replace Type and with additional capabilities
    /// </summary>
    public class Type2Extension : TypeExtension
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Type2Extension()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="typeName">Type name</param>
        public Type2Extension(string typeName)
        {
            this.TypeName = typeName;
        }

        /// <summary>
        /// Provide value for markup extension
        /// </summary>
        /// <param name="serviceProvider">Service provider</param>
        /// <returns>The resolved <see cref="Type"/>, including nested types written as Parent+Child</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Needs a XAML parse context that supplies IXamlTypeResolver.
            IXamlTypeResolver resolver = (IXamlTypeResolver)serviceProvider.GetService(typeof(IXamlTypeResolver));

            // Only the first '+' splits the name. For "A+B+C", "A" is resolved through XAML and
            // "B+C" is appended to A's full name.
            int plusPosition = TypeName.IndexOf('+');
            if (plusPosition < 0)
            {
                return resolver.Resolve(TypeName);
            }
            else
            {
                // parent and child relationship of nesting classes
                Type parentType = resolver.Resolve(TypeName.Substring(0, plusPosition));
                // Assembly.GetType returns null instead of throwing when the nested name isn't
                // found, so the extension then yields null.
                return parentType.Assembly.GetType(parentType.FullName + "+" + TypeName.Substring(plusPosition + 1));
            }
        }
    }
}
