/*
 * Loads zip image libraries from one directory and resolves references to images stored in them.
 * The directory is scanned the first time Libraries is read, and the loaded list is then reused.
 * GetImage checks whether an image is a library reference, records a telemetry event, and looks up
 * the library by file name and the image by name. When nothing matches, the original image is
 * returned, so callers always get an image back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class LibraryImageProvider
    {
        readonly string _imageLibrariesDirectory;
        readonly Telemetry.ITelemetry _telemetry;
        bool _initialized;
        List<ImageLibrary> _libraries = new List<ImageLibrary>();

        public LibraryImageProvider(string imageLibrariesDirectory, Telemetry.ITelemetry telemetry)
        {
            _imageLibrariesDirectory = imageLibrariesDirectory;
            _telemetry = telemetry;
        }

        public IEnumerable<ImageLibrary> Libraries
        {
            get
            {
                if (!_initialized)
                {
                    // If Directory.GetFiles throws, for example on a missing directory, the flag
                    // stays false and the next read scans again.
                    Initialize();
                    _initialized = true;
                }
                return _libraries;
            }
        }

        public ISerializableImage GetImage(ISerializableImage image)
        {
            if (image is SerializableLibraryImage libraryImage)
            {
                // Recorded for every library reference, including ones that then fail to resolve.
                _telemetry.UsedImageLibrary();
                // string.Equals compares ordinally and case-sensitively, and the first library
                // with that file name wins if several share it.
                SerializableLibraryImage libraryImg = Libraries.FirstOrDefault(library => library.FileName.Equals(libraryImage.LibraryName))?.GetImage(libraryImage.LibraryImageName);

                if (libraryImg != null)
                    return libraryImg;
            }
            // Non-library images and unresolved references are returned unchanged.
            return image;
        }

        /// <summary>
        /// Returns null when no library has that file name.
        /// </summary>
        public SerializableLibraryImage GetImage(string libraryName, string imageName) => Libraries.FirstOrDefault(library => library.FileName.Equals(libraryName))?.GetImage(imageName);

        void Initialize()
        {
            foreach (string file in Directory.GetFiles(_imageLibrariesDirectory))
            {
                // The extension check is case-sensitive, so a file ending in ".ZIP" is skipped.
                if (Path.GetExtension(file).Equals(".zip"))
                {
                    try
                    {
                        _libraries.Add(new ImageLibrary(file));
                    }
                    catch (Exception ex)
                    {
                        // A library that fails to open is only traced and skipped, so the
                        // remaining files still load.
                        Trace.WriteLine($"Error opening library {file}: {ex.Message}");
                    }
                }
            }
        }
    }
}
