using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A tool: its properties, its online views (what is shown while connected) and its settings
    /// views (offline settings editors). A new tool, or a quick tool made from a SID, starts with
    /// one online view and one settings view bound to that SID. Nodes of the tool reach the
    /// document and the application's services through the views' service provider.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ToolDocument : IServiceProvider, IDisposable
    {
        public const string DefaultOnlineViewName = "Online View";
        public const string DefaultSettingsViewName = "Settings View";
        public const string DefaultDeviceName = "Device";

        [JsonProperty("OnlineViews")]
        private List<OnlineView> _onlineViews = new List<OnlineView>();

        [JsonProperty("SettingsViews")]
        private List<SettingsView> _settingsViews = new List<SettingsView>();

        private ToolProperties _toolProperties = new ToolProperties();
        private OnlineView _currentOnlineView;
        private IServiceProvider _serviceProvider;
        private string _fileName;
        private bool _hasChanged;
        private bool _isDisposed;

        [JsonConstructor]
        protected ToolDocument()
        {
        }

        /// <summary>
        /// A new tool for the device that the SID describes.
        /// </summary>
        public ToolDocument(ISidDocument sidDocument)
            : this(sidDocument, null, false)
        {
        }

        /// <summary>
        /// A new tool for the device that the SID describes; a quick tool is one put together
        /// at run time from the SID's parameters rather than designed.
        /// </summary>
        public ToolDocument(ISidDocument sidDocument, IServiceContainer serviceContainer, bool isQuickTool)
        {
            _serviceProvider = serviceContainer;
            _toolProperties.IsQuickTool = isQuickTool;
            _toolProperties.ToolName = new LocalizedString(sidDocument?.ApplicationDescription ?? sidDocument?.Specification ?? string.Empty);
            IsNewTool = true;

            var maps = new ToolDeviceToSidSpecificationsMaps();
            maps.Add(new ToolDeviceToSidSpecificationsMap(new DeviceName(DefaultDeviceName), sidDocument));
            AttachOnlineView(new OnlineView(new LocalizedString(DefaultOnlineViewName), maps));
            AttachSettingsView(new SettingsView(new LocalizedString(DefaultSettingsViewName), sidDocument));
            _currentOnlineView = _onlineViews[0];
            AttachProperties(_toolProperties);
            _hasChanged = false;
        }

        #region Events

        public event Action<OnlineView> CurrentOnlineViewChanged;

        public event Action OnlineViewsChanged;

        public event Action<int> OnlineViewCountChanged;

        public event Action<OnlineView> OnlineViewAdded;

        public event Action<OnlineView> OnlineViewRemoved;

        public event Action<SettingsView> SettingsViewAdded;

        public event Action<SettingsView> SettingsViewRemoved;

        public event Action FileNameChanged;

        /// <summary>
        /// Raised when a node of the tool became shared or stopped being shared, so page views
        /// reload what they show.
        /// </summary>
        public event Action SharingUpdated;

        #endregion

        #region Properties

        public ToolProperties ToolProperties => _toolProperties;

        public bool IsQuickTool => _toolProperties.IsQuickTool;

        /// <summary>
        /// True until the tool has been saved or was opened from a file.
        /// </summary>
        public bool IsNewTool { get; private set; }

        public bool HasChanged => _hasChanged;

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                FileNameChanged?.Invoke();
            }
        }

        public LocalizedString ToolName
        {
            get { return _toolProperties.ToolName; }
            set { _toolProperties.ToolName = value; }
        }

        public LocalizedString Version
        {
            get { return _toolProperties.Version; }
            set { _toolProperties.Version = value; }
        }

        public LocalizedString Description
        {
            get { return _toolProperties.Description; }
            set { _toolProperties.Description = value; }
        }

        public string HelpFileName
        {
            get { return _toolProperties.HelpFileName; }
            set { _toolProperties.HelpFileName = value; }
        }

        public bool HideHomePage
        {
            get { return _toolProperties.HideHomePage; }
            set { _toolProperties.HideHomePage = value; }
        }

        public bool ShowPropertiesOnHomePage
        {
            get { return _toolProperties.ShowPropertiesOnHomePage; }
            set { _toolProperties.ShowPropertiesOnHomePage = value; }
        }

        /// <summary>
        /// Setting it loads that add-in of the add-in folder (none for null or empty).
        /// </summary>
        /// <exception cref="ArgumentException">The add-in folder holds no localization add-in of that name.</exception>
        public string LocalizationAddInName
        {
            get { return _toolProperties.LocalizationAddInName; }
            set
            {
                LocalizationProvider.CreateLocalizationAddIn(value);
                if (!string.IsNullOrEmpty(value) && !LocalizationProvider.AddInAssigned)
                {
                    throw new ArgumentException("'" + value + "' is not a localization add-in.");
                }
                _toolProperties.LocalizationAddInName = value;
            }
        }

        /// <summary>
        /// The application's services; views ask the document, and the document asks these.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
            set { _serviceProvider = value; }
        }

        #endregion

        #region Views

        public IList<OnlineView> OnlineViews => _onlineViews.AsReadOnly();

        public int OnlineViewCount => _onlineViews.Count;

        public IList<SettingsView> SettingsViews => _settingsViews.AsReadOnly();

        /// <summary>
        /// The view shown in run mode; null while none is chosen (a tool with several views
        /// waits for a device to pick one).
        /// </summary>
        public OnlineView CurrentOnlineView
        {
            get { return _currentOnlineView; }
            set
            {
                if (value != null && !_onlineViews.Contains(value))
                {
                    throw new ArgumentException("The view is not a view of this tool.");
                }
                if (_currentOnlineView == value)
                {
                    return;
                }
                _currentOnlineView = value;
                CurrentOnlineViewChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Adds an online view for the same devices and SIDs as the first view.
        /// </summary>
        public OnlineView AddOnlineView()
        {
            var maps = new ToolDeviceToSidSpecificationsMaps();
            foreach (var map in _onlineViews.FirstOrDefault()?.ToolDeviceToSidSpecificationsMaps ?? Enumerable.Empty<ToolDeviceToSidSpecificationsMap>())
            {
                maps.Add(new ToolDeviceToSidSpecificationsMap(new DeviceName(map.Name), map.DefaultSidDescriptionToSidDocumentMap?.SidDocument));
            }
            var view = new OnlineView(new LocalizedString(GetUniqueViewName(DefaultOnlineViewName, _onlineViews)), maps);
            AttachOnlineView(view);
            OnlineViewAdded?.Invoke(view);
            SignalOnlineViewsChanged();
            return view;
        }

        /// <summary>
        /// A tool keeps at least one online view.
        /// </summary>
        public bool CanRemoveOnlineViews(IEnumerable<OnlineView> views)
        {
            var removed = views.Where(_onlineViews.Contains).Distinct().Count();
            return removed > 0 && removed < _onlineViews.Count;
        }

        public void RemoveOnlineView(OnlineView view)
        {
            if (!_onlineViews.Remove(view))
            {
                return;
            }
            view.SubGraphChanged -= ViewSubGraphChanged;
            if (_currentOnlineView == view)
            {
                CurrentOnlineView = _onlineViews.FirstOrDefault();
            }
            OnlineViewRemoved?.Invoke(view);
            SignalOnlineViewsChanged();
            view.Dispose();
        }

        public void AddSettingsView(SettingsView view)
        {
            AttachSettingsView(view);
            SettingsViewAdded?.Invoke(view);
            MarkChanged();
        }

        /// <summary>
        /// A settings editor of the tool tree, which is a settings view here.
        /// </summary>
        public void RemoveSettingsView(BaseView view) => RemoveSettingsView((SettingsView)view);

        public void RemoveSettingsView(SettingsView view)
        {
            if (!_settingsViews.Remove(view))
            {
                return;
            }
            view.SubGraphChanged -= ViewSubGraphChanged;
            SettingsViewRemoved?.Invoke(view);
            MarkChanged();
            view.Dispose();
        }

        private void AttachOnlineView(OnlineView view)
        {
            _onlineViews.Add(view);
            AttachView(view);
        }

        private void AttachSettingsView(SettingsView view)
        {
            _settingsViews.Add(view);
            AttachView(view);
        }

        private void AttachView(BaseView view)
        {
            view.ServiceProvider = this;
            view.SubGraphChanged += ViewSubGraphChanged;
        }

        private void AttachProperties(ToolProperties toolProperties)
        {
            toolProperties.PropertyChanged += ToolPropertiesChanged;
        }

        private void SignalOnlineViewsChanged()
        {
            MarkChanged();
            OnlineViewCountChanged?.Invoke(_onlineViews.Count);
            OnlineViewsChanged?.Invoke();
        }

        private static string GetUniqueViewName<T>(string baseName, IEnumerable<T> views) where T : BaseView
        {
            var names = new HashSet<string>(views.Select(view => view.ToString()));
            if (!names.Contains(baseName))
            {
                return baseName;
            }
            int number = 2;
            while (names.Contains(baseName + " " + number))
            {
                number++;
            }
            return baseName + " " + number;
        }

        #endregion

        #region Changes

        private void ViewSubGraphChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            MarkChanged();
            SignalOfflineEditorButtonChanged(node, changeType);
            if (changeType != NodeChangeType.PropertyChanged)
            {
                // A page added to or removed from a second view changes its sharing.
                SharingUpdated?.Invoke();
            }
        }

        private void ToolPropertiesChanged(string propertyName)
        {
            MarkChanged();
        }

        private void MarkChanged()
        {
            _hasChanged = true;
        }

        /// <summary>
        /// Called once the tool has been written to or read from a file.
        /// </summary>
        protected void ClearChanged()
        {
            _hasChanged = false;
            IsNewTool = false;
        }

        #endregion

        /// <summary>
        /// Answers the document itself, its properties and the application's services.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(ToolDocument) || serviceType == GetType() || serviceType == typeof(ILayoutVersionProvider))
            {
                return this;
            }
            if (serviceType == typeof(ToolProperties))
            {
                return _toolProperties;
            }
            return _serviceProvider?.GetService(serviceType);
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _toolProperties.PropertyChanged -= ToolPropertiesChanged;
            foreach (BaseView view in _onlineViews.Cast<BaseView>().Concat(_settingsViews))
            {
                view.SubGraphChanged -= ViewSubGraphChanged;
                view.Dispose();
            }
            _currentOnlineView = null;
        }
    }
}
