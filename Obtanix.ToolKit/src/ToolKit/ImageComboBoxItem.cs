namespace Obtanix.ToolKit
{
    /// <summary>
    /// An entry of an ImageComboBox or ImageToolStripComboBox: its text is ToString(), its image
    /// the one under ImageKey in the box's ImageList.
    /// </summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem()
        {
        }

        public ImageComboBoxItem(string imageKey)
        {
            ImageKey = imageKey;
        }

        public string ImageKey { get; set; }
    }
}
