/*
 * Reads and writes a sealed tool: a zip archive inside a FormattedStream header of type SealedTool
 * and version 1. The first entry is the tool document, and each later entry is filed as a security
 * DLL (".dll" extension) or a SID file. Open only sorts the entry names into two lists; the tool
 * document is deserialized on first access. Each lookup that reads the archive rewinds the same
 * stream and extracts entries into memory. Compatible SID documents are cached, and the security
 * DLLs they need are written to random temp folders that Dispose deletes after closing the stream.
 * Save writes the tool file, the SID files and the DLLs into a new archive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ionic.Utils.Zip;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	public class SealedToolDocument : ISidDocumentProvider, IDisposable
	{
        /// <summary>
        /// The only format version OpenZipFile accepts, and the version Save writes.
        /// </summary>
        const ushort Version = 1;
        private readonly IServiceProvider _serviceProvider;
		/// <summary>
		/// Entry names as stored in the archive after Open, or paths on disk to add when saving.
		/// </summary>
		private List<string> _sidFileNames = new List<string>();
        /// <summary>
        /// AddSecurityDll keeps this list free of duplicates; the SID list accepts repeats.
        /// </summary>
        private List<string> _securityFileNames = new List<string>();
		private ushort _version = Version;
		private ToolDocument _toolDocument;
		/// <summary>
		/// Shared by every read of the archive. OpenZipFile rewinds it each time, so it must be
		/// seekable. Dispose closes it.
		/// </summary>
		private readonly Stream _stream;
		private string _toolDocumentName;
		private ILegacyUIDeserializer _legacyDeserializer;
        /// <summary>
        /// Documents found by GetCompatibleZippedSidDocument; GetCompatibleSidDocument searches
        /// these before reopening the archive.
        /// </summary>
        private List<ISidDocument> _cachedSidDocuments = new List<ISidDocument>();
        /// <summary>
        /// Temp folders holding extracted security DLLs, each deleted recursively by Dispose.
        /// </summary>
        private List<string> _tempPathsToDelete = new List<string>();

        /// <summary>
        /// Read-mode constructor used by Open and GetToolProperties; the tool document stays null
        /// until first accessed.
        /// </summary>
        private SealedToolDocument(Stream stream, string toolDocumentName, ILegacyUIDeserializer legacyDeserializer, IServiceProvider serviceProvider)
        {
			_stream = stream;
			_toolDocumentName = toolDocumentName;
			_legacyDeserializer = legacyDeserializer;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Write-mode constructor: wraps an output stream and an already loaded tool document for
        /// Save.
        /// </summary>
        public SealedToolDocument(Stream outStream, ToolDocument toolDocument)
        {
            _stream = outStream;
            _toolDocument = toolDocument;
        }

        public void Dispose()
        {
            _cachedSidDocuments.Clear();
            if (_stream != null)
            {
                _stream.Close();
            }
            // Deletion errors are swallowed, so a folder whose files are still in use does not
            // stop the other folders from being removed.
            _tempPathsToDelete.ForEach(path =>
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch
                {
                    // failure to clean up is not fatal
                }
            });
        }

        public ToolDocument ToolDocument
        {
			get
			{
				// First access extracts and deserializes archive entry 0; later reads return the
				// same instance. In write mode the field is already set.
				if (_toolDocument == null)
				{
					DeserializeToolDocument();
				}
				return _toolDocument;
			}
        }

        public void AddSidFileName(string sidFileName)
        {
            _sidFileNames.Add(sidFileName);
        }
        
        public void AddSecurityDll(string securityFileName)
        {
            if (!_securityFileNames.Contains(securityFileName))
            {
                _securityFileNames.Add(securityFileName);
            }
        }

		/// <summary>
		/// Reads only entry 0, the tool document, to get its properties without building a full
		/// SealedToolDocument.
		/// </summary>
		public static ToolProperties GetToolProperties(Stream inStream, IServiceProvider serviceProvider)
		{
			var document = new SealedToolDocument(inStream, string.Empty, null, serviceProvider);
			using (ZipFile zipFile = document.OpenZipFile())
			{
				Stream toolStream = document.ExtractFileFromZip(zipFile, zipFile.EntryFilenames[0]);

				return ToolDocument.GetToolProperties(zipFile.EntryFilenames[0], toolStream);
			}
		}

		/// <summary>
		/// Checks the header before handing the stream on. On success the returned document owns
		/// the file stream; on any failure the stream is closed and the exception passed up.
		/// </summary>
		public static SealedToolDocument Open(string toolFileName, string toolDocumentName, ILegacyUIDeserializer legacyDeserializer, IServiceProvider serviceProvider)
		{
		    Stream stream = null;
			try
			{
				stream = new FileStream(toolFileName, FileMode.Open, FileAccess.Read);
				var formattedStream = new FormattedStream(stream);
				if (formattedStream.FormatType == FormattedStream.FormatTypes.SealedTool)
				{
					// Rewinds because FormattedStream has already read past the start; OpenZipFile
					// rewinds and validates the header again.
					stream.Position = 0;
					return Open(stream, toolDocumentName, legacyDeserializer, serviceProvider);
				}
				throw new ArgumentException("Invalid file type.  File is not a sealed tool.");
			}
			catch (Exception ex)
			{
				if (stream != null)
				{
					stream.Close();
				}
				throw ex;
			}
		}

		/// <summary>
		/// Entry 0 is skipped as the tool document. Each later entry is sorted by extension, with
		/// any case: "x64/key.DLL" goes to the security list and any other name to the SID list.
		/// </summary>
		public static SealedToolDocument Open(Stream inStream, string toolDocumentName, ILegacyUIDeserializer legacyDeserializer, IServiceProvider serviceProvider)
        {
			var document = new SealedToolDocument(inStream, toolDocumentName, legacyDeserializer, serviceProvider);
			using (ZipFile zipFile = document.OpenZipFile())
			{
				for (int i = 1; i < zipFile.EntryFilenames.Count; i++)
				{
                    if (Path.GetExtension(zipFile.EntryFilenames[i]).Equals(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        document.AddSecurityDll(zipFile.EntryFilenames[i]);
                    }
                    else
                    {
                        document.AddSidFileName(zipFile.EntryFilenames[i]);
                    }
				}
			}
			return document;
		}

		/// <summary>
		/// Extracts the whole entry into memory and rewinds it, so readers start at byte 0.
		/// </summary>
		private Stream ExtractFileFromZip(ZipFile zipFile, string extractFilename)
		{
			var stream = new MemoryStream();
			zipFile.Extract(extractFilename, stream);
			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// Each call rewinds the shared stream and checks the header again, so the archive can be
		/// opened many times over one stream; the caller disposes the returned ZipFile. A wrong
		/// type, or a version other than 1, throws FormatException after a trace line.
		/// </summary>
		private ZipFile OpenZipFile()
		{
		    _stream.Position = 0;
			FormattedStream formattedstream = null;
			try
			{
				formattedstream = new FormattedStream(_stream);
                if (formattedstream.FormatType != FormattedStream.FormatTypes.SealedTool)
                {
                    throw new FormatException("Unsupported file type.");
                }
				_version = (ushort)formattedstream.Version;
				if (_version != Version)
				{
					throw new FormatException("Unsupported file version: " + _version + ".");
				}
				return ZipFile.Read(formattedstream);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("Error reading sealedTool file: {0}", ex.Message));
				throw;
			}
		}

		/// <summary>
		/// Needs the write-mode constructor; entries are added from disk paths, with the tool
		/// document first, matching readers that take entry 0 as the tool document.
		/// </summary>
		public void Save()
		{
            FormattedStream.FormatTypes formatType = FormattedStream.FormatTypes.SealedTool;
            using (var zipFile = new ZipFile(new FormattedStream(_stream, formatType, Version)))
            {
                zipFile.AddFile(_toolDocument.FileName);
                foreach (string sidFile in _sidFileNames)
                {
                    zipFile.AddFile(sidFile);
                }
                foreach (string securityFile in _securityFileNames)
                {
                    zipFile.AddFile(securityFile);
                }
                zipFile.Save();
            }
		}

        /// <summary>
        /// Loads each listed SID entry until one has exactly the requested specification. That one
        /// is cached and returned open; non-matching ones are disposed, entries that fail to load
        /// are skipped, and null means none matched.
        /// </summary>
        private ISidDocument GetCompatibleZippedSidDocument(string specification)
        {
            using (ZipFile zipFile = OpenZipFile())  // don't leave the zip file open
            {
                foreach (string sidFile in _sidFileNames)
                {
                    try
                    {
                        ISidDocument sidDoc = new SidDocument(ExtractFileFromZip(zipFile, sidFile));
                        if (sidDoc.Specification == specification)
                        {
                            _cachedSidDocuments.Add(sidDoc);
                            return sidDoc;
                        }
                        sidDoc.Dispose();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            return null;
        }

		/// <summary>
		/// Returns an empty SidFileProperties with a null Identifier when the SID cannot be parsed
		/// (FormatException); the public overload drops those. Other exceptions propagate, such as
		/// First finding no entry that ends with the name.
		/// </summary>
		private SidFileProperties GetSidFileProperties(ZipFile zipFile, string sidFileName)
		{
			SidFileProperties sidFileProperties = new SidFileProperties();
			try
			{
				// The sidFileName given in the zipFile path is a relative path, whereas this function
				// is expected to be passed the full path. This is done in seal+protect mode, where
				// multiple AVT applications are bundled into a single sealed tool.
				// Frist we need to get the full path from the zipFile. This can be done with the following LINQ
				// expression.
				string truePathName = zipFile.First(entry => entry.FileName.EndsWith(sidFileName)).FileName;
				// Uses the member-level _toolDocument for Location when loaded, otherwise the
				// first zip entry name, which is what the tool document's FileName is set to.
				using (ISidDocument sidDoc = new SidDocument(ExtractFileFromZip(zipFile, truePathName)))
				{
					sidFileProperties = new SidFileProperties();
					sidFileProperties.Identifier = sidDoc.Identifier;
					sidFileProperties.Location = "Sealed Tool : " + (_toolDocument != null ? _toolDocument.FileName : zipFile.EntryFilenames[0]);
					sidFileProperties.Specification = sidDoc.Specification;
					sidFileProperties.Description = sidDoc.ApplicationDescription;
					// Keeps the name as it was passed, not the full entry path found above.
					sidFileProperties.FileName = sidFileName;
					sidFileProperties.SecurityDllPath = sidDoc.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath;
				}
			}
			catch (FormatException e)
			{
				Trace.WriteLine(String.Format("SidFileStore: Unable to open SID file {0}: {1}", sidFileName, e.Message));
			}
			return sidFileProperties;
		}

        /// <summary>
        /// Writes the DLL named in the SID into a fresh temp folder and points the SID's 64-bit or
        /// 32-bit DLL path, matching the process, at the written file. A 64-bit process needs an
        /// entry ending with the configured path; a 32-bit process tries that first and then falls
        /// back to matching the bare file name.
        /// </summary>
        private void ExtractSecurityDll(ZipFile zipFile, SidDocument sidDoc)
        {
            string sidDllFolder = CreateTempPath();
            string securityDllName = sidDoc.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath;
            string securityDllPath;
            string securityDllUncompressedPath;
            if (Environment.Is64BitProcess)
            {
                // Backslashes become forward slashes to match zip entry names, e.g. configured
                // "x64\key.dll" matches entry "proj/x64/key.dll".
                ZipEntry zipEntry = zipFile.FirstOrDefault(entry => entry.FileName.EndsWith(securityDllName.Replace("\\", "/")));
                if (zipEntry == null)
                {
                    throw new FileNotFoundException("Could not find the 64-bit security dll in the sealed tool.");
                }

                securityDllUncompressedPath = zipEntry.FileName;
                Directory.CreateDirectory(Path.Combine(sidDllFolder, "x64"));  // folder with dll in it should be named x64 even though we are in a 64 bit process
                // Throws if the configured path would resolve outside the temp folder, e.g. one
                // containing "..".
                securityDllPath = CombineWithinFolder(sidDllFolder, securityDllName);
                sidDoc.XcpApplicationProtocolConfiguration.x64SeedAndKeyFunctionDllPath = securityDllPath;
            }
            else
            {
                if (zipFile.Any(entry => entry.FileName.EndsWith(securityDllName.Replace("\\", "/"))))
                {
                    Directory.CreateDirectory(Path.Combine(sidDllFolder, "x86"));
                    securityDllPath = CombineWithinFolder(sidDllFolder, securityDllName);
                    securityDllUncompressedPath = zipFile.First(entry => entry.FileName.EndsWith(securityDllName.Replace("\\", "/"))).FileName;
                }
                else
                {
                    // There may be zipfiles from Protect Toolkit 3.0 that do not have x86 and x64 folders, so search by name only.
                    string bitlessSecurityDllName = Path.GetFileName(securityDllName);
                    securityDllPath = CombineWithinFolder(sidDllFolder, bitlessSecurityDllName);
                    // First throws InvalidOperationException if no entry ends with the bare name;
                    // this happens before the try block, so it reaches the caller.
                    securityDllUncompressedPath = zipFile.First(entry => entry.FileName.EndsWith(bitlessSecurityDllName)).FileName;
                }
                sidDoc.XcpApplicationProtocolConfiguration.x86SeedAndKeyFunctionDllPath = securityDllPath;
            }

            // The folder is registered for cleanup only after a successful copy. On failure it is
            // deleted at once instead, and no exception leaves this method.
            Stream outStream = null;
            try
            {
                outStream = new FileStream(securityDllPath, FileMode.Create, FileAccess.Write);
                Stream inStream = ExtractFileFromZip(zipFile, securityDllUncompressedPath);
                inStream.CopyTo(outStream);
                outStream.Flush();

                _tempPathsToDelete.Add(sidDllFolder);
            }
            catch
            {
                if (outStream != null)
                {
                    outStream.Close();
                }
                Directory.Delete(sidDllFolder, true);
            }
            finally
            {
                if (outStream != null)
                {
                    outStream.Close();
                }
            }
        }
        
        /// <summary>
        /// Both paths are made absolute, and the folder gets exactly one trailing separator, so
        /// C:\Temp\TKab does not count as containing C:\Temp\TKabc\x.dll. Example: folder
        /// C:\Temp\TKab with "..\x.dll" resolves to C:\Temp\x.dll, which fails the prefix test and
        /// throws. The combined path is returned, not the normalized one.
        /// </summary>
        private static string CombineWithinFolder(string folder, string relativePath)
        {
            string combinedPath = Path.Combine(folder, relativePath);
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(combinedPath);
            if (!fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The security dll path lies outside of the extraction folder.");
            }
            return combinedPath;
        }

        /// <summary>
        /// Loops until the random name is used by neither a directory nor a file, then creates the
        /// directory.
        /// </summary>
        private string CreateTempPath()
        {
            string tempPath;
            do
            {
                tempPath = Path.Combine(Path.GetTempPath(), "TK" + Path.GetRandomFileName());
            } while (Directory.Exists(tempPath) || File.Exists(tempPath));
            Directory.CreateDirectory(tempPath);
            return tempPath;
        }

        #region ISidDocumentProvider Members

        /// <summary>
        /// Returns whether or not this is the one and only SID document source.
        /// </summary>
        /// <returns>
        /// True, when the tool document should be the only source of SID documents. 
        /// False, when the tool document is referencing a SID. 
        /// </returns>
        public bool IsOneAndOnlySidProvider
        {
            get { return true; }
        }

        /// <summary>
        /// Looks the SID up by the identifier's file name through OpenSidDocument, which also
        /// extracts any security DLL it needs.
        /// </summary>
        public ISidDocument GetSidDocument(ApplicationIdentifier sidIdentifer)
        {
            return OpenSidDocument(sidIdentifer.AsFilename);
        }

        /// <summary>
        /// Finds the first compatible sid document with the given specification.
        /// </summary>
        /// <param name="specification"></param>
        /// <returns></returns>
        private ISidDocument GetCompatibleSidDocument(string specification)
        {
            // Exact, case-sensitive match on specification; a hit avoids reopening the archive.
            ISidDocument sidDoc = _cachedSidDocuments.Find(
                (ISidDocument sidDocument) =>
                {
                    return sidDocument.Specification.Equals(specification);
                });
            if (sidDoc != null)
            {
                Trace.WriteLine("Found compatible cached SID document:  " + sidDoc.Identifier);
                return sidDoc;
            }

            sidDoc = GetCompatibleZippedSidDocument(specification);
            if (sidDoc != null)
            {
                Trace.WriteLine("Found compatible SID Document:  " + specification);
                return sidDoc;
            }

            Trace.WriteLine("Did not find compatible SID document.");
            return null;
        }

        /// <summary>
        /// One result per specification that matched, in the order given; unmatched specifications
        /// are left out, and repeated specifications can return the same cached document.
        /// </summary>
        public List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications)
        {
            var sidDocuments = new List<ISidDocument>();
            foreach (var specification in specifications)
            {
                ISidDocument sidDocument = GetCompatibleSidDocument(specification);
                if (sidDocument != null)
                {
                    sidDocuments.Add(sidDocument);
                }
            }
            return sidDocuments;
        }

        /// <summary>
        /// Unlike the first-match search, returns every SID entry whose specification is in the
        /// list, keyed by entry name, and does not use the cache. Documents that match nothing are
        /// disposed, and unreadable entries are skipped.
        /// </summary>
        public Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] specifications)
        {
            var sidDocuments = new Dictionary<string, ISidDocument>();
            using (ZipFile zipFile = OpenZipFile())
            {
                foreach (string sidFile in _sidFileNames)
                {
                    try
                    {
                        ISidDocument document = new SidDocument(ExtractFileFromZip(zipFile, sidFile));
                        foreach (string specification in specifications)
                        {
                            if (document.Specification == specification)
                            {
                                sidDocuments.Add(sidFile, document);
                            }
                        }

                        if (!sidDocuments.ContainsKey(sidFile))
                        {
                            document.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            return sidDocuments;
        }

        /// <summary>
        /// Opens the archive once for all SID entries; entries that could not be parsed come back
        /// with a null Identifier and are left out.
        /// </summary>
        public SidFileProperties[] GetSidFileProperties()
        {
            var sidObjects = new List<SidFileProperties>();

            using (ZipFile zipFile = OpenZipFile())
            {
                foreach (string sidFile in _sidFileNames)
                {
                    SidFileProperties sidFilePropertyObject = GetSidFileProperties(zipFile, sidFile);
                    //this is set to check for seadfileproperty objects that failed to be properly set.
                    if ( sidFilePropertyObject.Identifier != null )
                        sidObjects.Add(sidFilePropertyObject);
                }
                return sidObjects.ToArray();
            }
        }

        /// <summary>
        /// Matches on file name only, ignoring folders, so "x86/name" and "x64/name" both match
        /// "name". Each match is loaded and has its security DLL extracted. When several match, the
        /// one whose specification equals that of the entry found for sidFilePath is preferred;
        /// otherwise the first is returned.
        /// </summary>
        public ISidDocument OpenSidDocument(string sidFilePath)
        {
            // Work around because the sidFile.Identifier.Specification is blank, so we can not use it to find a compatible sid
            using (ZipFile zipFile = OpenZipFile())
            {
                var sidDocuments = new List<ISidDocument>();
                foreach (string sidFile in _sidFileNames)
                {
                    if (Path.GetFileName(sidFile).Equals(Path.GetFileName(sidFilePath)))
                    {
                        var sidDoc = new SidDocument(ExtractFileFromZip(zipFile, sidFile));
                        if (sidDoc.XcpApplicationProtocolConfiguration.ContainsSecurityDllName)
                        {
                            ExtractSecurityDll(zipFile, sidDoc);
                        }
                        sidDocuments.Add(sidDoc);
                    }
                }
                if (sidDocuments.Count > 0)
                {
                    // Null when the lookup throws, e.g. when no entry ends with sidFilePath; the
                    // first match is then returned.
                    SidFileProperties requestedSidFileProperties = GetSingleSidFileProperties(zipFile, sidFilePath);
                    if (requestedSidFileProperties != null && sidDocuments.Any(s => s.Specification.Equals(requestedSidFileProperties.Specification)))
                    {
                        return sidDocuments.FirstOrDefault(s => s.Specification.Equals(requestedSidFileProperties.Specification));
                    }
                    return sidDocuments.FirstOrDefault();     
                }
                return null;
            }
        }

        private SidFileProperties GetSingleSidFileProperties(ZipFile zipFile, string sidFilePath)
        {
            try
            {
                return GetSidFileProperties(zipFile, sidFilePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void ReadSidFile(ISidReader sidReader, ApplicationIdentifier sidIdentifier)
        {
            // SID documents here come only from the archive, so reading through an ISidReader is
            // not supported.
            throw new NotImplementedException("Cannot read sid documents with a sealed tool.");
        }

        #endregion

        private void DeserializeToolDocument()
        {
            using (ZipFile zipFile = OpenZipFile())
            {
                Stream stream = ExtractFileFromZip(zipFile, zipFile.EntryFilenames[0]);

				_toolDocument = ToolDocument.Open(stream, _toolDocumentName, _legacyDeserializer, _serviceProvider);
                // The entry name becomes FileName, which then appears in the Location of SID file
                // properties.
                _toolDocument.FileName = zipFile.EntryFilenames[0];
            }
        }
    }
}
