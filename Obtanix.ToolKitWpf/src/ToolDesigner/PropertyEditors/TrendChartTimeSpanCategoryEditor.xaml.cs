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
        /// and disposed on Unload.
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

            var viewModel = _trendChartTimeSpanEditor.DataContext as TrendChartTimeSpanEditorViewModel;

            if(viewModel != null)
            {
                viewModel.Dispose();
            }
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
