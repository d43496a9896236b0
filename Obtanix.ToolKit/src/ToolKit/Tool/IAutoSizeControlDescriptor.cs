namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control that may size itself to its content once, when it is first shown.
    /// </summary>
    public interface IAutoSizeControlDescriptor : IControlDescriptor
    {
        bool AllowAutoSize { get; }
    }
}
