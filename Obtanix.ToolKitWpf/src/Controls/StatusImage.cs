/*
 * Lists the status kinds a control can show as an image, including None.
 */
namespace Obtanix.ToolKitWpf.Controls
{
    public enum StatusImage
    {
        None,
        Error,
        Lock,
        Disconnect
    }
}
