using System.IO;

namespace Obtanix.ToolKit.Mru
{
    /// <summary>
    /// A recently used file as a menu entry: its path, shown by file name.
    /// </summary>
    public class FileMruItem
    {
        public FileMruItem(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        public override string ToString()
        {
            return FileName;
        }
    }
}
