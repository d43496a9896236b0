using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// A settings file shown in a panel (e.g. the file a settings association made): its settings
    /// as rows of the settings tree (GenericSettingsEditorTreeViewModel), read and written through
    /// the registry, and the editor of the composite setting (a table, a logic manager, a
    /// structure) a row opens, shown beside the tree until it is closed.
    /// </summary>
    public class GenericSettingsEditorPanelViewModel : INotifyPropertyChanged, IServiceProvider, IDisposable
    {
        private readonly SettingsFile _settingsFile;
        private readonly IWriteConstraintChangeService _writeConstraintChangeService;
        private IControlDescriptor _compositeControlDescriptor;
        private bool _isEditMode;
        private bool _allowDelete;

        public GenericSettingsEditorPanelViewModel(GenericSettingsEditorTreeViewModel treeViewModel, ParameterDocumentUserRegistry registry,
            IUserInteraction userInteraction, SettingsFile settingsFile, IWriteConstraintChangeService writeConstraintChangeService,
            IServiceProvider serviceProvider, bool showNotes)
        {
            GenericSettingsEditorTreeViewModel = treeViewModel;
            ParameterDocumentUserRegistry = registry;
            UserInteraction = userInteraction;
            ServiceProvider = serviceProvider;
            ShowNotes = showNotes;
            _settingsFile = settingsFile;
            _writeConstraintChangeService = writeConstraintChangeService;
            GenericSettingsEditorTreeViewModel.PropertyChanged += TreeViewModelPropertyChanged;
            AddRows();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GenericSettingsEditorTreeViewModel GenericSettingsEditorTreeViewModel { get; }

        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; }

        public IUserInteraction UserInteraction { get; }

        public IServiceProvider ServiceProvider { get; }

        public bool ShowNotes { get; }

        public string Notes
        {
            get { return _settingsFile.Notes; }
            set
            {
                _settingsFile.Notes = value;
                SignalPropertyChanged(nameof(Notes));
            }
        }

        public int FilteredSettingsCount => GenericSettingsEditorTreeViewModel.FilteredSettingsCount;

        /// <summary>
        /// Whether the settings can be changed (the panel is read-only otherwise).
        /// </summary>
        public bool IsEditMode
        {
            get { return _isEditMode; }
            set
            {
                _isEditMode = value;
                SignalPropertyChanged(nameof(IsEditMode));
            }
        }

        /// <summary>
        /// Whether settings may be taken out of the file.
        /// </summary>
        public bool AllowDelete
        {
            get { return _allowDelete; }
            set
            {
                _allowDelete = value;
                SignalPropertyChanged(nameof(AllowDelete));
            }
        }

        /// <summary>
        /// The composite setting whose editor is open; null while none is.
        /// </summary>
        public IControlDescriptor CompositeControlDescriptor
        {
            get { return _compositeControlDescriptor; }
            private set
            {
                _compositeControlDescriptor = value;
                SignalPropertyChanged(nameof(CompositeControlDescriptor));
            }
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService) && _writeConstraintChangeService != null)
            {
                return _writeConstraintChangeService;
            }

            return ServiceProvider.GetService(serviceType);
        }

        public void Dispose()
        {
            GenericSettingsEditorTreeViewModel.PropertyChanged -= TreeViewModelPropertyChanged;
            CompositeControlDescriptor = null;
            GenericSettingsEditorTreeViewModel.Dispose();
        }

        /// <summary>
        /// A row for each setting of the file that is shown (hidden ones are not), in the file's
        /// order.
        /// </summary>
        private void AddRows()
        {
            var dataGridDescriptor = GenericSettingsEditorTreeViewModel.DataGridDescriptor;
            dataGridDescriptor.BeginAddingOrRemovingChildren();
            foreach (var setting in _settingsFile.SortedSettings)
            {
                var toolParameterName = new ToolParameterName((DeviceName)null, setting.Name);
                var descriptor = setting.IsHidden ? null : _settingsFile.Descriptor(toolParameterName);
                if (descriptor == null)
                {
                    continue;
                }

                var row = DataGridRowDescriptorFactory.BuildDataGridRowDescriptor(toolParameterName, descriptor,
                    _settingsFile, setting.Name.LastSubName, dataType => UserInteraction.PreferredNumberFormat, new DataGridColumnsConfiguration(),
                    controlDescriptor => CompositeControlDescriptor = controlDescriptor, () => CompositeControlDescriptor = null);
                if (row != null)
                {
                    dataGridDescriptor.AddChild(row);
                }
            }
            dataGridDescriptor.EndAddingOrRemovingChildren();
        }

        private void TreeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GenericSettingsEditorTreeViewModel.FilteredSettingsCount))
            {
                SignalPropertyChanged(nameof(FilteredSettingsCount));
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
