/*
 * Loads an image library from a zip archive. The constructor reads the archive once and copies
 * each entry ending in ".svg" into memory, then closes it. Each image is tagged with the archive
 * path and its entry path, and can be looked up later by its library image name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Utils.Zip;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class ImageLibrary
    {
        readonly string _filename;
        readonly List<SerializableLibraryImage> _images = new List<SerializableLibraryImage>();

        public ImageLibrary( string filename )
        {
            _filename = filename;

            using ( var zipFile = ZipFile.Read(_filename) )
            {
                foreach (string entrypath in zipFile.EntryFilenames)
                {
                    // The comparison is case-sensitive, so an entry ending in ".SVG" is skipped.
                    if (Path.GetExtension(entrypath).Equals(".svg"))
                    {
                        var svgStream = ExtractFileFromZip(zipFile, entrypath);
                        _images.Add(new SerializableLibraryImage(svgStream, filename, entrypath));
                    }
                }
            }
        }

        public string FileName
        {
            get { return _filename; }
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(_filename); }
        }

        public IEnumerable<ISerializableImage> Images
        {
            get { return _images; }
        }

        public SerializableLibraryImage GetImage(string imageName)
        {
            // Returns the first image whose name matches, so on duplicate names the earlier entry
            // wins; returns null when no image matches.
            return _images.FirstOrDefault(image => (image.LibraryImageName.Equals(imageName) ));
        }

        private Stream ExtractFileFromZip(ZipFile zipFile, string extractFilename)
        {
            MemoryStream stream = new MemoryStream();
            zipFile.Extract(extractFilename, stream);
            // The stream is rewound after extraction so its reader starts at the first byte, not
            // at the end.
            stream.Position = 0;
            return stream;
        }

    }
}
