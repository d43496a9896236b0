using System.IO;
using System.IO.Compression;
using System.Text;
using Obtanix.Utility;

namespace Obtanix.Tests
{
    /// <summary>A file as the SID builder writes a .sid: the formatted stream's header, then the text gzip'd.</summary>
    internal static class FormattedFile
    {
        public static string Write(string path, string text, FormattedStream.FormatTypes type = FormattedStream.FormatTypes.Sid, int version = 1)
        {
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                var formatted = new FormattedStream(file, new GZipStream(file, CompressionMode.Compress), type, version);
                var bytes = Encoding.UTF8.GetBytes(text);
                formatted.Write(bytes, 0, bytes.Length);
                formatted.Close();
            }
            return path;
        }
    }
}
