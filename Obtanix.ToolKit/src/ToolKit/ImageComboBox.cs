using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A combo box that draws each item's image (an ImageComboBoxItem's ImageKey in ImageList)
    /// left of its text.
    /// </summary>
    public class ImageComboBox : ComboBox
    {
        public ImageComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        public ImageList ImageList { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            DrawImageItem(e, e.Index >= 0 ? Items[e.Index] : null, ImageList, Font);
            base.OnDrawItem(e);
        }

        /// <summary>
        /// Draws one entry: background, the item's image if ImageList has its key, then the text.
        /// </summary>
        internal static void DrawImageItem(DrawItemEventArgs e, object item, ImageList imageList, Font font)
        {
            e.DrawBackground();
            if (item == null)
            {
                return;
            }

            int textLeft = e.Bounds.Left + 2;
            var imageItem = item as ImageComboBoxItem;
            if (imageList != null && imageItem != null && imageItem.ImageKey != null && imageList.Images.ContainsKey(imageItem.ImageKey))
            {
                Image image = imageList.Images[imageItem.ImageKey];
                int top = e.Bounds.Top + (e.Bounds.Height - imageList.ImageSize.Height) / 2;
                e.Graphics.DrawImage(image, new Rectangle(textLeft, top, imageList.ImageSize.Width, imageList.ImageSize.Height));
                textLeft += imageList.ImageSize.Width + 2;
            }

            var textBounds = new Rectangle(textLeft, e.Bounds.Top, e.Bounds.Right - textLeft, e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, item.ToString(), font, textBounds, e.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            e.DrawFocusRectangle();
        }
    }
}
