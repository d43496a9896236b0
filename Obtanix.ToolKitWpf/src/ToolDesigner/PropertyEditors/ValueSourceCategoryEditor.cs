using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary />
	public partial class ValueSourceCategoryEditor : UserControl
	{
        #region Public methods

        /// <summary />
		public ValueSourceCategoryEditor()
		{
			InitializeComponent();

            // Each new data context gets its own mappings view model, and unloading disposes the
            // current one.
            DataContextChanged += OnDataContextChanged;
            Unloaded += OnDataEditorUnloaded;
		}

        #endregion


        #region Non-public methods

        /// <summary />
        private void OnDataEditorUnloaded(object sender, RoutedEventArgs e)
        {
            // 916532: Dispose of data context to remove event handlers of the view model and its children
            if (_mappingsValueSourceDescriptorEditor.DataContext != null)
            {
                ((DataModelsValueSourceDescriptorEditorViewModel)_mappingsValueSourceDescriptorEditor.DataContext).Dispose();
            }

            Loaded += OnDataEditorLoaded;
        }

        /// <summary />
        private void OnDataEditorLoaded(object sender, RoutedEventArgs e)
        {
            // A load after an unload gives the same data context a new view model in place of the
            // disposed one.
            Loaded -= OnDataEditorLoaded;
            OnDataContextChanged(this, new DependencyPropertyChangedEventArgs(DataContextProperty, null, DataContext));
        }

        /// <summary />
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disposes the old view model before replacing it so it stops listening to the
            // previous model.
            if (_mappingsValueSourceDescriptorEditor.DataContext != null)
            {
                // 916532: Dispose of data context to remove event handlers of the view model and its children
                var viewModel = _mappingsValueSourceDescriptorEditor.DataContext as DataModelsValueSourceDescriptorEditorViewModel;
                viewModel?.Dispose();
            }

            // A non-null data context must be an IDataModel, and its children feed the new view model.
            _mappingsValueSourceDescriptorEditor.DataContext = this.DataContext == null
                ? null
                : new DataModelsValueSourceDescriptorEditorViewModel(((IDataModel)this.DataContext).Children);
        }

        #endregion
    }
}
