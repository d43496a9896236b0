namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component whose numbers are shown in a chosen number format.
    /// </summary>
    public interface IFormatable
    {
        NumberFormat NumberFormat { get; set; }
    }
}
