/*
 * Code-behind for the filtered parameter editor template. When the grid assigns an IPropertyModel
 * as DataContext, the view replaces it with a view model wrapping that model. The open button
 * builds a searchable tree of compatible parameter descriptors and shows it in a popup. Choosing a
 * descriptor writes its Name into the property value and closes the popup. Closing the popup
 * unsubscribes from and disposes the tree view model, so each opening builds a fresh one.
 */
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for FilteredParameterDescriptorEditorView.xaml
    /// </summary>
    public partial class FilteredParameterDescriptorEditorView
    {
        /// <summary>
        /// Registered without metadata, so it defaults to false.
        /// </summary>
        public static readonly DependencyProperty CommitOnEnterKeyProperty = DependencyProperty.Register(
            "CommitOnEnterKey",
            typeof(bool),
            typeof(FilteredParameterDescriptorEditorView)
            );

        private SearchableParameterTreeViewModel _searchableParameterTreeViewModel;

        #region Constructors

        public FilteredParameterDescriptorEditorView()
        {
            InitializeComponent();
            // Setting a local null value stops the tree from inheriting the editor's DataContext
            // until the popup is opened.
            _searchableParameterTreeView.DataContext = null;
            DataContextChanged += FilteredParameterDescriptorEditorView_DataContextChanged;
        }

        #endregion

        #region Properties

        public bool CommitOnEnterKey
        {
            get { return (bool)GetValue(CommitOnEnterKeyProperty); }
            set { SetValue(CommitOnEnterKeyProperty, value); }
        }

        private FilteredParameterDescriptorEditorViewModel ViewModel =>
            (FilteredParameterDescriptorEditorViewModel)DataContext;

        #endregion

        #region Event Handlers

        private void _openPopupButton_Click(object sender, RoutedEventArgs e)
        {
            _textBox.Focus();

            // The filter and the service provider come from the view model, which uses the first
            // target when the selection is merged.
            _searchableParameterTreeViewModel =
                new SearchableParameterTreeViewModel(
                    CompatibleParameterDescriptorsProvider.GetCompatibleParameterDescriptors(
                        ViewModel.GetCompatibleTypesFilterProvider(), ViewModel.GetServiceProvider()));

            _searchableParameterTreeView.DataContext = _searchableParameterTreeViewModel;
            _searchableParameterTreeViewModel.SelectedItemChanged += ParameterTreeViewSelectedItemChanged;

            _popup.IsOpen = true;
        }

        /// <summary>
        /// The field check ignores events that arrive after the popup has closed. A null selection
        /// leaves both the value and the popup unchanged.
        /// </summary>
        private void ParameterTreeViewSelectedItemChanged()
        {
            if (_searchableParameterTreeViewModel == null)
                return;

            if (_searchableParameterTreeViewModel.SelectedParameterDescriptor != null)
            {
                ViewModel.Value = _searchableParameterTreeViewModel.SelectedParameterDescriptor.Name;
                _popup.IsOpen = false;
            }
        }
        private void _popup_Closed(object sender, System.EventArgs e)
        {
            if (_searchableParameterTreeViewModel != null)
            {
                _searchableParameterTreeViewModel.SelectedItemChanged -= ParameterTreeViewSelectedItemChanged;
                _searchableParameterTreeViewModel.Dispose();
                _searchableParameterTreeViewModel = null;
            }
        }

        /// <summary>
        /// Replacing the DataContext raises this event again, but the new view model is not an
        /// IPropertyModel, so the second call does nothing.
        /// </summary>
        private void FilteredParameterDescriptorEditorView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IPropertyModel pm = DataContext as IPropertyModel;
            if (pm != null) { DataContext = new FilteredParameterDescriptorEditorViewModel(pm); }

        }
        #endregion

    }
}
