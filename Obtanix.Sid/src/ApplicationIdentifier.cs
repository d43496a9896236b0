using System;
using System.IO;

namespace Obtanix.Sid
{
    /// <summary>
    /// Names a device application and the file that describes it: the identifier the device
    /// reports and the file extension (".sid"). Identifiers compare without case.
    /// </summary>
    [Serializable]
    public class ApplicationIdentifier : IEquatable<ApplicationIdentifier>
    {
        public ApplicationIdentifier()
            : this(string.Empty, string.Empty)
        {
        }

        public ApplicationIdentifier(string identifier, string extension)
        {
            Identifier = identifier ?? string.Empty;
            Extension = extension ?? string.Empty;
        }

        /// <summary>From a SID file's name (without extension) and its extension.</summary>
        public static ApplicationIdentifier CreateFromSidFile(string fileName, string extension)
        {
            return new ApplicationIdentifier(fileName, extension);
        }

        public string Identifier { get; }

        public string Extension { get; }

        public bool IsEmpty => Identifier.Length == 0;

        /// <summary>The file name of the application's SID: identifier and extension, with characters a file name cannot hold replaced by '_'.</summary>
        public string AsFilename
        {
            get
            {
                var name = Identifier;
                foreach (var c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                return name + Extension;
            }
        }

        /// <summary>AsFilename without the extension.</summary>
        public string AsFilenameWithoutExtension => AsFilename.Substring(0, AsFilename.Length - Extension.Length);

        public bool Equals(ApplicationIdentifier other)
        {
            if (ReferenceEquals(other, null)) return false;
            return string.Equals(Identifier, other.Identifier, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Extension, other.Extension, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => Equals(obj as ApplicationIdentifier);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Identifier) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Extension);

        public override string ToString() => Identifier;
    }
}
