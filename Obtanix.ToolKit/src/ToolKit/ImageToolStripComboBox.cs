using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A tool strip combo box that draws each item's image (an ImageComboBoxItem's ImageKey in
    /// ImageList) left of its text.
    /// </summary>
    public class ImageToolStripComboBox : ToolStripComboBox
    {
        public ImageToolStripComboBox()
        {
            ComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            ComboBox.DrawItem += ComboBox_DrawItem;
        }

        public ImageList ImageList { get; set; }

        private void ComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            ImageComboBox.DrawImageItem(e, e.Index >= 0 ? Items[e.Index] : null, ImageList, Font);
        }
    }
}
