using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// The SID specifications found in the SID file folders (the SID provider's files, one entry
    /// per specification, the first file found for it) and the one chosen: choosing one opens its
    /// SID file, which is then SidDocument; a file that cannot be read is reported.
    /// </summary>
    public class SidSpecSelectorPropertiesViewModel : INotifyPropertyChanged
    {
        private readonly IServiceProvider _serviceProvider;
        private IUserInteraction _userInteraction;
        private SidFileProperties _currentSelection;
        private ISidDocument _sidDocument;
        private string _message;

        public SidSpecSelectorPropertiesViewModel(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            PropertiesList = new ObservableCollection<SidFileProperties>();
            Refresh();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the selection changes, with whether a SID file could be opened for it.
        /// </summary>
        public event Action<bool> CurrentSelectionChanged;

        public ObservableCollection<SidFileProperties> PropertiesList { get; }

        /// <summary>
        /// What the user is asked to choose the SID for.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                SignalPropertyChanged(nameof(Message));
            }
        }

        public SidFileProperties CurrentSelection
        {
            get { return _currentSelection; }
            set
            {
                _currentSelection = value;
                _sidDocument = value == null ? null : OpenSidDocument(value.FileName);
                SignalPropertyChanged(nameof(CurrentSelection));
                SignalPropertyChanged(nameof(SidDocument));
                CurrentSelectionChanged?.Invoke(_sidDocument != null);
            }
        }

        /// <summary>
        /// The SID of the specification chosen; null while none is chosen or its file cannot be
        /// read.
        /// </summary>
        public ISidDocument SidDocument => _sidDocument;

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        /// <summary>
        /// Lists the specifications of the SID file folders again.
        /// </summary>
        public void Refresh()
        {
            PropertiesList.Clear();
            var sidFileProperties = SidDocumentProvider?.GetSidFileProperties() ?? new SidFileProperties[0];
            foreach (var properties in sidFileProperties.Where(properties => properties != null))
            {
                if (PropertiesList.All(listed => listed.Specification != properties.Specification))
                {
                    PropertiesList.Add(properties);
                }
            }
        }

        private ISidDocumentProvider SidDocumentProvider => (ISidDocumentProvider)_serviceProvider?.GetService(typeof(ISidDocumentProvider));

        private ISidDocument OpenSidDocument(string sidFilePath)
        {
            try
            {
                var sidDocument = SidDocumentProvider?.OpenSidDocument(sidFilePath);
                if (sidDocument != null)
                {
                    return sidDocument;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("SID selection: the SID file " + sidFilePath + " cannot be read.\n" + exception);
            }

            _userInteraction?.DisplayError("SID Selection", "Error reading SID file.");
            return null;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
