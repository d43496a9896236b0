/*
 * Thumbnail sizes a list view property editor can offer.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public enum ListViewThumbnailSize
    {
        Small,
        Medium,
        Large
    }
}
