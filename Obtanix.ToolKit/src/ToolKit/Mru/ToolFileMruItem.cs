namespace Obtanix.ToolKit.Mru
{
    /// <summary>
    /// A recently used tool file.
    /// </summary>
    public class ToolFileMruItem : FileMruItem
    {
        public ToolFileMruItem(string filePath)
            : base(filePath)
        {
        }
    }
}
