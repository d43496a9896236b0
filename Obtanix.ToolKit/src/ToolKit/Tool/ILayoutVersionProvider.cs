namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The layout version of the tool (0 the legacy layout, 1 the current one), which decides
    /// default sizes and fonts.
    /// </summary>
    public interface ILayoutVersionProvider
    {
        int LayoutVersion { get; }
    }
}
