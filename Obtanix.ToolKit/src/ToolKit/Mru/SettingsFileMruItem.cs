namespace Obtanix.ToolKit.Mru
{
    /// <summary>
    /// A recently used settings file.
    /// </summary>
    public class SettingsFileMruItem : FileMruItem
    {
        public SettingsFileMruItem(string filePath)
            : base(filePath)
        {
        }
    }
}
