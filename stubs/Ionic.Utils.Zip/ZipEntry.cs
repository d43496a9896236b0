// Stand-in for Ionic.Utils.Zip.ZipEntry (old Ionic zip library, not served): one entry of a
// ZipFile, named by its path inside the archive (forward slashes).
namespace Ionic.Utils.Zip
{
    public class ZipEntry
    {
        internal ZipEntry(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
