// Stand-in for Ionic.Utils.Zip.ZipFile (old Ionic zip library, not served): read an archive from a
// file or stream, list and extract its entries, or add files to a new archive written to a stream
// on Save. The archive work is done by System.IO.Compression.ZipArchive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Ionic.Utils.Zip
{
    public class ZipFile : IEnumerable<ZipEntry>, IDisposable
    {
        private readonly ZipArchive _readArchive;
        private readonly Stream _writeStream;
        private readonly List<string> _filesToAdd = new List<string>();
        private readonly List<ZipEntry> _entries = new List<ZipEntry>();

        /// <summary>
        /// A new archive, written to the stream by Save.
        /// </summary>
        public ZipFile(Stream outputStream)
        {
            _writeStream = outputStream ?? throw new ArgumentNullException(nameof(outputStream));
        }

        private ZipFile(ZipArchive archive)
        {
            _readArchive = archive;
            _entries.AddRange(archive.Entries.Select(entry => new ZipEntry(entry.FullName)));
        }

        public static ZipFile Read(string fileName)
        {
            return Read(File.OpenRead(fileName), false);
        }

        /// <summary>
        /// Reads the archive from the stream, which stays open.
        /// </summary>
        public static ZipFile Read(Stream stream)
        {
            return Read(stream, true);
        }

        private static ZipFile Read(Stream stream, bool leaveOpen)
        {
            return new ZipFile(new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen));
        }

        /// <summary>
        /// The entry names in archive order.
        /// </summary>
        public ReadOnlyCollection<string> EntryFilenames => _entries.Select(entry => entry.FileName).ToList().AsReadOnly();

        /// <summary>
        /// Queues a file; its entry name is its path without the drive or root, with forward
        /// slashes.
        /// </summary>
        public void AddFile(string fileName)
        {
            if (_writeStream == null)
            {
                throw new InvalidOperationException("Files can only be added to a new archive.");
            }
            _filesToAdd.Add(fileName);
            _entries.Add(new ZipEntry(EntryNameOf(fileName)));
        }

        public void Save()
        {
            if (_writeStream == null)
            {
                throw new InvalidOperationException("Only a new archive can be saved.");
            }
            using (var archive = new ZipArchive(_writeStream, ZipArchiveMode.Create, true))
            {
                foreach (var fileName in _filesToAdd)
                {
                    var entry = archive.CreateEntry(EntryNameOf(fileName));
                    using (var entryStream = entry.Open())
                    using (var fileStream = File.OpenRead(fileName))
                    {
                        fileStream.CopyTo(entryStream);
                    }
                }
            }
            _writeStream.Flush();
        }

        /// <summary>
        /// Writes the named entry's content to the stream.
        /// </summary>
        public void Extract(string entryName, Stream outputStream)
        {
            var entry = _readArchive?.GetEntry(entryName) ?? throw new ArgumentException("The archive has no entry " + entryName + ".");
            using (var entryStream = entry.Open())
            {
                entryStream.CopyTo(outputStream);
            }
        }

        private static string EntryNameOf(string fileName)
        {
            var root = Path.GetPathRoot(fileName) ?? string.Empty;
            return fileName.Substring(root.Length).Replace('\\', '/').TrimStart('/');
        }

        public IEnumerator<ZipEntry> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _readArchive?.Dispose();
        }
    }
}
