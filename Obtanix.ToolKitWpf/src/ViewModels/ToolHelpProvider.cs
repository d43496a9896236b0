using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// The help file of the open tool: its HelpFileName, relative to the folder of the tool file,
    /// a compiled HTML help (.chm) or a PDF. The file is watched, so a help file changed outside the
    /// ToolKit is reported.
    /// </summary>
    public class ToolHelpProvider : IToolHelpProvider, IDisposable
    {
        private readonly IToolDocumentProvider _toolDocumentProvider;
        private ToolDocument _toolDocument;
        private FileSystemWatcher _helpFileWatcher;

        public ToolHelpProvider(IToolDocumentProvider toolDocumentProvider)
        {
            _toolDocumentProvider = toolDocumentProvider;
            _toolDocumentProvider.ToolDocumentOpened += ToolDocumentOpened;
            _toolDocumentProvider.NewToolDocumentOpened += ToolDocumentOpened;
            _toolDocumentProvider.ToolDocumentClosed += ToolDocumentClosed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action ToolHelpFileChanged;

        public bool IsToolHelpAvailable => HelpFilePath != null && File.Exists(HelpFilePath);

        public bool IsToolHelpCompiledHtml => IsToolHelpAvailable && string.Equals(Path.GetExtension(HelpFilePath), ".chm", StringComparison.OrdinalIgnoreCase);

        public bool IsToolHelpPdf => IsToolHelpAvailable && string.Equals(Path.GetExtension(HelpFilePath), ".pdf", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The full path of the tool's help file; null without a tool, a saved tool file or a help
        /// file name.
        /// </summary>
        public string HelpFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_toolDocument?.FileName) || string.IsNullOrEmpty(_toolDocument.HelpFileName))
                {
                    return null;
                }

                return Path.Combine(Path.GetDirectoryName(_toolDocument.FileName), _toolDocument.HelpFileName);
            }
        }

        public bool CanShowToolHelp()
        {
            return IsToolHelpAvailable;
        }

        /// <summary>
        /// Opens the tool's help file at its start.
        /// </summary>
        public void ShowToolHelp()
        {
            ShowHelpTopic(null);
        }

        /// <summary>
        /// Opens the help file at the topic the descriptor links to, for a compiled HTML help (a
        /// topic or topic id); a PDF is opened as a whole.
        /// </summary>
        public void ShowHelpTopic(HelpInformationDescriptor helpInformation)
        {
            if (!IsToolHelpAvailable)
            {
                return;
            }

            string link = helpInformation?.HelpLink;
            var linkType = string.IsNullOrEmpty(link) ? HelpLinkType.None : helpInformation.LinkType;
            if (IsToolHelpCompiledHtml)
            {
                switch (linkType)
                {
                    case HelpLinkType.HtmlHelpTopic:
                        System.Windows.Forms.Help.ShowHelp(null, HelpFilePath, System.Windows.Forms.HelpNavigator.Topic, link);
                        break;
                    case HelpLinkType.HtmlHelpTopicId:
                        System.Windows.Forms.Help.ShowHelp(null, HelpFilePath, System.Windows.Forms.HelpNavigator.TopicId, link);
                        break;
                    default:
                        System.Windows.Forms.Help.ShowHelp(null, HelpFilePath);
                        break;
                }

                return;
            }

            // A PDF opens in the application the system gives it, at its start.
            Process.Start(new ProcessStartInfo(HelpFilePath) { UseShellExecute = true });
        }

        public void Dispose()
        {
            _toolDocumentProvider.ToolDocumentOpened -= ToolDocumentOpened;
            _toolDocumentProvider.NewToolDocumentOpened -= ToolDocumentOpened;
            _toolDocumentProvider.ToolDocumentClosed -= ToolDocumentClosed;
            Follow(null);
        }

        private void ToolDocumentOpened()
        {
            Follow(_toolDocumentProvider.ToolDocument);
        }

        private void ToolDocumentClosed(ToolDocument toolDocument)
        {
            Follow(null);
        }

        private void Follow(ToolDocument toolDocument)
        {
            if (_toolDocument != null)
            {
                _toolDocument.ToolProperties.PropertyChanged -= ToolPropertiesChanged;
                _toolDocument.FileNameChanged -= WatchHelpFile;
            }

            _toolDocument = toolDocument;
            if (_toolDocument != null)
            {
                _toolDocument.ToolProperties.PropertyChanged += ToolPropertiesChanged;
                _toolDocument.FileNameChanged += WatchHelpFile;
            }

            WatchHelpFile();
        }

        /// <summary>
        /// The help file name and the tool file name (a tool saved elsewhere) decide the path.
        /// </summary>
        private void ToolPropertiesChanged(string propertyName)
        {
            if (propertyName == nameof(ToolProperties.HelpFileName))
            {
                WatchHelpFile();
            }
        }

        private void WatchHelpFile()
        {
            if (_helpFileWatcher != null)
            {
                _helpFileWatcher.Changed -= HelpFileChanged;
                _helpFileWatcher.Created -= HelpFileChanged;
                _helpFileWatcher.Deleted -= HelpFileChanged;
                _helpFileWatcher.Dispose();
                _helpFileWatcher = null;
            }

            string helpFilePath = HelpFilePath;
            if (helpFilePath != null && Directory.Exists(Path.GetDirectoryName(helpFilePath)))
            {
                _helpFileWatcher = new FileSystemWatcher(Path.GetDirectoryName(helpFilePath), Path.GetFileName(helpFilePath));
                _helpFileWatcher.Changed += HelpFileChanged;
                _helpFileWatcher.Created += HelpFileChanged;
                _helpFileWatcher.Deleted += HelpFileChanged;
                _helpFileWatcher.EnableRaisingEvents = true;
            }

            SignalHelpAvailability();
        }

        /// <summary>
        /// Raised on the watcher's thread; the listeners are told on the UI thread.
        /// </summary>
        private void HelpFileChanged(object sender, FileSystemEventArgs e)
        {
            SynchronizationContextProvider.Singleton.Context.Post(state =>
            {
                ToolHelpFileChanged?.Invoke();
                SignalHelpAvailability();
            }, null);
        }

        private void SignalHelpAvailability()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsToolHelpAvailable)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsToolHelpCompiledHtml)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsToolHelpPdf)));
        }
    }
}
