namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// How a component is shown in lists and trees: its name and the key of its icon.
    /// </summary>
    public interface IVisualAttributesProvider
    {
        string DisplayName { get; }

        string ImageResourceKey { get; }
    }
}
