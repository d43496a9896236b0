using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component with a user-given identifier (its label).
    /// </summary>
    public interface IComponentIdentifierProvider
    {
        LocalizedString Identifier { get; }
    }
}
