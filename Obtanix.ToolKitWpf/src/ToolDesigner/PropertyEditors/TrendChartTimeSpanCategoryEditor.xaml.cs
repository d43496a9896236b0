namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Windows;
    using System.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;

    /// <summary>
    /// Interaction logic for TrendChartTimeSpanCategoryEditor.xaml
    /// </summary>
    public partial class TrendChartTimeSpanCategoryEditor : UserControl
    {
        /// <summary>
        /// Same lifecycle as the storage category editor: a view model is made per category model
        /// (again on a load after an unload) and disposed on Unload.
        /// </summary>
        public TrendChartTimeSpanCategoryEditor()
        {
            InitializeComponent();

            DataContextChanged += CategoryEditorDataContextChanged;
            Unloaded += EditorUnloaded;
        }

        void EditorUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= EditorUnloaded;
            DataContextChanged -= CategoryEditorDataContextChanged;
            Loaded += CategoryEditorLoaded;

            var viewModel = _trendChartTimeSpanEditor.DataContext as TrendChartTimeSpanEditorViewModel;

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
            Unloaded += EditorUnloaded;
            DataContextChanged += CategoryEditorDataContextChanged;
            CategoryEditorDataContextChanged(this, new DependencyPropertyChangedEventArgs(DataContextProperty, null, DataContext));
        }

        private void CategoryEditorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newCategoryEditorModel = e.NewValue as CategoryEditorModel;

            if (newCategoryEditorModel != null)
            {
                (_trendChartTimeSpanEditor.DataContext as TrendChartTimeSpanEditorViewModel)?.Dispose();
                // The new view model is set before the old model is disposed.
                _trendChartTimeSpanEditor.DataContext = new TrendChartTimeSpanEditorViewModel(newCategoryEditorModel);
            }

            var oldCategoryEditorModel = e.OldValue as CategoryEditorModel;

            if (oldCategoryEditorModel != null)
            {
                oldCategoryEditorModel.Dispose();
            }
        }
    }
}
