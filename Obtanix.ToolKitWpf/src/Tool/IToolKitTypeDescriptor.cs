/*
 * Turns a property's code name into the name shown to users.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    public interface IToolKitTypeDescriptor
    {
        string GetDisplayablePropertyName(string propertyName);
    }
}
