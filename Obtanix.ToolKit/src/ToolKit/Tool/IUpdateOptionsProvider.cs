namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component whose parameter can be read again and again while it is shown.
    /// </summary>
    public interface IUpdateOptionsProvider
    {
        bool UpdateContinuously { get; }
    }
}
