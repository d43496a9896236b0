using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obtanix.ToolKit.LegacyUISerialization;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Imports views of another tool file into the open tool: Browse reads the file and lists its
    /// online views and settings views, Import moves the ticked ones into the open tool (the list
    /// keeps the rest, so more can be imported from the same file).
    /// </summary>
    public class ImportViewsViewModel : INotifyPropertyChanged, IDisposable
    {
        private const string ToolFileFilter = "Tools (*.wtool)|*.wtool";

        private readonly ToolDocument _toolDocument;
        private readonly IServiceProvider _serviceProvider;
        private IUserInteraction _userInteraction;
        private ToolDocument _sourceDocument;
        private string _fileName;

        public ImportViewsViewModel(ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            _toolDocument = toolDocument;
            _serviceProvider = serviceProvider;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The tool file the views come from; null until one is read.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            private set
            {
                _fileName = value;
                SignalPropertyChanged(nameof(FileName));
            }
        }

        public ObservableCollection<SelectableViewViewModel> Views { get; } = new ObservableCollection<SelectableViewViewModel>();

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        /// <summary>
        /// Asks for a tool file and lists its views; a file that cannot be read is reported and
        /// leaves the list as it was.
        /// </summary>
        public void Browse()
        {
            string initialDirectory = string.IsNullOrEmpty(_toolDocument.FileName) ? null : Path.GetDirectoryName(_toolDocument.FileName);
            if (!_userInteraction.PromptForFileName(out string[] fileNames, initialDirectory, ToolFileFilter, "Import Views") || fileNames.Length == 0)
            {
                return;
            }
            string fileName = fileNames[0];
            ToolDocument sourceDocument;
            _userInteraction.Wait();
            try
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    sourceDocument = ToolDocument.Open(stream, Path.GetFileNameWithoutExtension(fileName), new LegacyUIDeserializer(), _serviceProvider);
                }
            }
            catch (Exception exception)
            {
                _userInteraction.DisplayError(ToolKitApplication.ProductName, "Unable to read the views of '" + Path.GetFileName(fileName) + "'. " + exception.Message);
                return;
            }
            finally
            {
                _userInteraction.StopWaiting();
            }

            _sourceDocument?.Dispose();
            _sourceDocument = sourceDocument;
            FileName = fileName;
            Views.Clear();
            foreach (var view in sourceDocument.AllViews)
            {
                Views.Add(new SelectableViewViewModel(view));
            }
        }

        public bool CanImport()
        {
            return Views.Any(view => view.IsSelected);
        }

        public void Import()
        {
            foreach (var selected in Views.Where(view => view.IsSelected).ToList())
            {
                _toolDocument.ImportView(_sourceDocument, selected.View);
                Views.Remove(selected);
            }
        }

        public void Dispose()
        {
            _sourceDocument?.Dispose();
            _sourceDocument = null;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
