using System;
using System.ComponentModel;
using System.IO;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// The SID of an application cannot be found among the SID files: the user locates the file
    /// (BrowseForSidFile). A file of the same application is opened (SidDocument) and the
    /// selected callback runs; another file is refused with the reason (Message).
    /// </summary>
    public class SidNotFoundViewModel : INotifyPropertyChanged
    {
        private const string SidFileFilter = "SID Files (*.sid)|*.sid";
        private readonly ApplicationIdentifier _applicationIdentifier;
        private readonly IServiceProvider _serviceProvider;
        private IUserInteraction _userInteraction;
        private Action _sidSelected;
        private string _message;

        /// <summary>
        /// The chained constructor runs first and fixes the title. The callback is stored only
        /// after it returns.
        /// </summary>
        public SidNotFoundViewModel(ApplicationIdentifier applicationIdentifier, IServiceProvider serviceProvider, Action sidSelected)
            : this("SID File Selection", applicationIdentifier, serviceProvider)
        {
            _sidSelected = sidSelected;
        }

        /// <summary>
        /// This constructor leaves the callback null until SetSidSelectedCallback is called. Until
        /// then a matching file is still taken, but nothing is notified.
        /// </summary>
        public SidNotFoundViewModel(string title, ApplicationIdentifier applicationIdentifier, IServiceProvider serviceProvider)
        {
            Title = title;
            _applicationIdentifier = applicationIdentifier;
            _serviceProvider = serviceProvider;
            // The field is set directly, so no PropertyChanged is raised for the initial text.
            _message = "The SID file " + applicationIdentifier.AsFilename + " of the device application could not be found. Locate the file to use.";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        /// <summary>The SID the user located; null until then.</summary>
        public ISidDocument SidDocument { get; private set; }

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        public void SetSidSelectedCallback(Action sidSelected)
        {
            _sidSelected = sidSelected;
        }

        public void BrowseForSidFile()
        {
            // SetUserInteraction must have been called first. A cancelled prompt leaves Message
            // and SidDocument as they were.
            if (!_userInteraction.PromptForFileName(out string[] fileNames, string.Empty, SidFileFilter, "Locate " + _applicationIdentifier.AsFilename,
                _applicationIdentifier.AsFilename))
            {
                return;
            }
            // Only the first chosen name is used.
            SelectSidFile(fileNames[0]);
        }

        /// <summary>Opens the file; it is taken when it describes the application.</summary>
        public void SelectSidFile(string filePath)
        {
            var sidDocumentProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            ISidDocument sidDocument;
            try
            {
                sidDocument = sidDocumentProvider.OpenSidDocument(filePath);
            }
            catch (Exception exception) when (exception is IOException || exception is FormatException || exception is UnauthorizedAccessException || exception is InvalidDataException)
            {
                Message = "The file " + filePath + " cannot be read as a SID file: " + exception.Message;
                return;
            }
            // A null document and a document of another application are both refused. The refused
            // one is disposed rather than kept open.
            if (sidDocument == null || !_applicationIdentifier.Equals(sidDocument.Identifier))
            {
                Message = "The file " + filePath + " describes " + (sidDocument?.Identifier?.ToString() ?? "no application") + ", not " + _applicationIdentifier + ". Locate the SID file of " + _applicationIdentifier + ".";
                sidDocument?.Dispose();
                return;
            }
            // SidDocument is set before the callback so the callback can read it.
            SidDocument = sidDocument;
            _sidSelected?.Invoke();
        }
    }
}
