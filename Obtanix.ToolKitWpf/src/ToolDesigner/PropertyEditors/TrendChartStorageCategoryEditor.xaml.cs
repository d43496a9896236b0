/*
 * Hosts the trend chart storage editor inside a property grid category and owns the view model
 * given to it. Each time the data context becomes a CategoryEditorModel, the previous view model
 * is disposed and a new TrendChartStorageEditorViewModel is built around the new category model.
 * The previous category model is disposed as well. On Unloaded the handlers are detached and the
 * view model disposed, and the next Loaded attaches them again and rebuilds from the current data
 * context. As a result, the subscriptions and a live view model exist only while the control is
 * loaded.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Windows;
    using System.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;

    /// <summary>
    /// Interaction logic for TrendChartStorageCategoryEditor.xaml
    /// </summary>
    public partial class TrendChartStorageCategoryEditor : UserControl
    {
        public TrendChartStorageCategoryEditor()
        {
            InitializeComponent();

            DataContextChanged += CategoryEditorDataContextChanged;
            Unloaded += CategoryEditorUnloaded;
        }

        private void CategoryEditorUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= CategoryEditorUnloaded;
            DataContextChanged -= CategoryEditorDataContextChanged;
            // Loaded is subscribed only here, so the first load does nothing and only a reload
            // after an unload rebuilds the view model.
            Loaded += CategoryEditorLoaded;

            var viewModel = _trendChartStorageEditor.DataContext as TrendChartStorageEditorViewModel;

            if(viewModel != null)
            {
                viewModel.Dispose();
            }
        }

        private void CategoryEditorLoaded(object sender, RoutedEventArgs e)
        {
            // A load after an unload attaches the handlers again and gives the current data context
            // a new view model in place of the disposed one.
            Loaded -= CategoryEditorLoaded;
            Unloaded += CategoryEditorUnloaded;
            DataContextChanged += CategoryEditorDataContextChanged;
            // Replays the current data context as a change from null. The old-model branch is
            // therefore skipped and only a new view model is created.
            CategoryEditorDataContextChanged(this, new DependencyPropertyChangedEventArgs(DataContextProperty, null, DataContext));
        }

        private void CategoryEditorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newCategoryEditorModel = e.NewValue as CategoryEditorModel;

            if (newCategoryEditorModel != null)
            {
                (_trendChartStorageEditor.DataContext as TrendChartStorageEditorViewModel)?.Dispose();
                _trendChartStorageEditor.DataContext = new TrendChartStorageEditorViewModel(newCategoryEditorModel);
            }

            var oldCategoryEditorModel = e.OldValue as CategoryEditorModel;

            if (oldCategoryEditorModel != null)
            {
                // This runs even when the new context is not a CategoryEditorModel, so replacing a
                // category model with anything else still disposes it.
                oldCategoryEditorModel.Dispose();
            }
        }
    }
}
