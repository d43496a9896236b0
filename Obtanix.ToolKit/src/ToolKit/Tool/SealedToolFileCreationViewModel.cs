using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.ToolOptions.Services;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Creates a sealed tool file (.wstool) of the saved tool: the tool file, the SID files of
    /// its devices' specifications and the security libraries those SIDs name, packed by
    /// SealedToolDocument. A sealed tool is its own and only SID provider, so every
    /// specification of the tool needs a SID file.
    /// </summary>
    public class SealedToolFileCreationViewModel : INotifyPropertyChanged
    {
        private const string SealedToolFileFilter = "Sealed Tools (*.wstool)|*.wstool";

        private readonly ToolDocument _toolDocument;
        private readonly ISidDocumentProvider _sidDocumentProvider;
        private readonly IUserInteraction _userInteraction;
        private string _fileName;
        private bool? _dialogResult;

        /// <param name="toolDocument">The tool, saved to its file.</param>
        /// <param name="sidDocumentProvider">The application's SID files, searched for the
        /// specifications the tool's devices name that have no SID document yet.</param>
        /// <param name="userInteraction">Asks for the file and tells why a tool cannot be sealed.</param>
        public SealedToolFileCreationViewModel(ToolDocument toolDocument, ISidDocumentProvider sidDocumentProvider, IUserInteraction userInteraction)
        {
            _toolDocument = toolDocument;
            _sidDocumentProvider = sidDocumentProvider;
            _userInteraction = userInteraction;
            _fileName = string.IsNullOrEmpty(toolDocument.FileName)
                ? null
                : Path.ChangeExtension(toolDocument.FileName, JsonFileService.SealedToolFileExtension);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The sealed tool file to create; beside the tool file by default.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                SignalPropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// True once the sealed tool is created; the dialog closes then.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set
            {
                _dialogResult = value;
                SignalPropertyChanged(nameof(DialogResult));
            }
        }

        public void Browse()
        {
            string initialDirectory = string.IsNullOrEmpty(FileName) ? null : Path.GetDirectoryName(FileName);
            if (_userInteraction.PromptToSaveFileName(out string fileName, Path.GetFileName(FileName), initialDirectory, SealedToolFileFilter,
                    "Create Sealed Tool", JsonFileService.SealedToolFileExtension))
            {
                FileName = fileName;
            }
        }

        public bool CanCreate()
        {
            return !string.IsNullOrWhiteSpace(FileName);
        }

        public void Create()
        {
            if (CreateSealedTool())
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Writes the sealed tool to FileName; false (the user told why) when the tool is not
        /// saved, a SID file or security library is missing, or the file cannot be written. A
        /// file that existed is replaced only once the new one is complete.
        /// </summary>
        public bool CreateSealedTool()
        {
            if (string.IsNullOrEmpty(_toolDocument.FileName) || !File.Exists(_toolDocument.FileName) || _toolDocument.HasChanged)
            {
                _userInteraction.InformUser(ToolKitApplication.ProductName, "Save the tool before creating a sealed tool.");
                return false;
            }

            var sidFileNames = new List<string>();
            var securityFileNames = new List<string>();
            var missing = new List<string>();
            foreach (var sidDocument in GetSidDocuments(missing))
            {
                string sidFileName = (sidDocument as SidDocument)?.FilePath;
                if (string.IsNullOrEmpty(sidFileName) || !File.Exists(sidFileName))
                {
                    missing.Add("the SID file of " + sidDocument.Specification);
                    continue;
                }
                if (!sidFileNames.Contains(sidFileName))
                {
                    sidFileNames.Add(sidFileName);
                }
                foreach (string securityFileName in GetSecurityFileNames(sidDocument, sidFileName))
                {
                    if (!File.Exists(securityFileName))
                    {
                        missing.Add("the security library " + securityFileName);
                    }
                    else if (!securityFileNames.Contains(securityFileName))
                    {
                        securityFileNames.Add(securityFileName);
                    }
                }
            }

            if (missing.Count > 0)
            {
                _userInteraction.DisplayError(ToolKitApplication.ProductName, "The sealed tool cannot be created. Not found: " + string.Join(", ", missing) + ".");
                return false;
            }

            string temporaryFileName = FileName + ".tmp";
            try
            {
                using (var sealedToolDocument = new SealedToolDocument(new FileStream(temporaryFileName, FileMode.Create, FileAccess.Write, FileShare.None), _toolDocument))
                {
                    sidFileNames.ForEach(sealedToolDocument.AddSidFileName);
                    securityFileNames.ForEach(sealedToolDocument.AddSecurityDll);
                    sealedToolDocument.Save();
                }

                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                File.Move(temporaryFileName, FileName);
                Trace.WriteLine("Sealed tool created:  " + FileName);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException
                || exception is NotSupportedException)
            {
                Trace.WriteLine(string.Format("Unable to create sealed tool {0} : {1}", FileName, exception));
                if (File.Exists(temporaryFileName))
                {
                    File.Delete(temporaryFileName);
                }
                _userInteraction.DisplayError(ToolKitApplication.ProductName, "Error creating the sealed tool '" + Path.GetFileName(FileName) + "':\n\n" + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// The SID documents of every specification the tool's views (and the views within them)
        /// name: the one a device already has, else the first the application's SID files hold.
        /// A specification without either is added to missing.
        /// </summary>
        private IEnumerable<ISidDocument> GetSidDocuments(List<string> missing)
        {
            var maps = new List<SidDescriptionToSidDocumentMap>();
            foreach (var view in _toolDocument.AllViews)
            {
                view.ForEachNodeInGraph<BaseView>(nestedView =>
                {
                    maps.AddRange(nestedView.ToolDeviceToSidSpecificationsMaps
                        .SelectMany(map => map.SidDescriptionToSidDocumentMaps)
                        .Where(map => !string.IsNullOrEmpty(map.Specification)));
                    return true;
                });
            }

            var sidDocuments = new List<ISidDocument>();
            foreach (string specification in maps.Select(map => map.Specification).Distinct())
            {
                var sidDocument = maps.Where(map => map.Specification == specification).Select(map => map.SidDocument).FirstOrDefault(document => document != null)
                    ?? _sidDocumentProvider?.GetFirstCompatibleSidDocuments(new[] { specification }).FirstOrDefault();
                if (sidDocument == null)
                {
                    missing.Add("a SID file of " + specification);
                }
                else
                {
                    sidDocuments.Add(sidDocument);
                }
            }
            return sidDocuments;
        }

        /// <summary>
        /// The 64-bit and 32-bit security libraries the SID names; a relative name is found
        /// beside the SID file, where the sealed tool's reader expects it by that name.
        /// </summary>
        private static IEnumerable<string> GetSecurityFileNames(ISidDocument sidDocument, string sidFileName)
        {
            var configuration = sidDocument.XcpApplicationProtocolConfiguration;
            if (configuration == null)
            {
                return Enumerable.Empty<string>();
            }
            return new[] { configuration.x64SeedAndKeyFunctionDllPath, configuration.x86SeedAndKeyFunctionDllPath }
                .Where(name => !string.IsNullOrEmpty(name))
                .Select(name => Path.IsPathRooted(name) ? name : Path.Combine(Path.GetDirectoryName(sidFileName), name))
                .Distinct();
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
