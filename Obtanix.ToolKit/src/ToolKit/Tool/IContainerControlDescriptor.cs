namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control that holds other controls, listed under its display name in trees.
    /// </summary>
    public interface IContainerControlDescriptor : IControlDescriptor
    {
        string DisplayName { get; }
    }
}
