using System.Windows.Controls;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using System;
using System.Windows;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for CompositeTypeView.xaml
    /// </summary>
    public partial class CompositeTypeView : UserControl, IValuePositioner
    {
        public event Action ValueAlignmentRequested;
        public CompositeTypeView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Negative values are clamped to 0 because a column width cannot be negative.
        /// </summary>
        public int ValueComponentLeftEdge 
        {
            set 
            {
                // We want to right align the launch button to the right side of the ValueArea
                int destinationColumnWidth = Math.Max(0, value);
                this._rootGrid.ColumnDefinitions[0].Width = new GridLength(destinationColumnWidth);
            }
        }

        public int PreferredValueComponentLeftEdge 
        {
            get
            {
                // Rounded up so the button is never clipped. A width of 300.5 with a 24 button and
                // 2+2 margins gives 273.
                return (int)Math.Ceiling(this.ActualWidth - _launchButton.ActualWidth - _launchButton.Margin.Left - _launchButton.Margin.Right); 
            }
        }


        /// <summary>
        /// The launch button opens the editor of the composite setting (an array, a lookup table,
        /// a logic manager or a structure), when its settings can be edited.
        /// </summary>
        private void LaunchButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is CompositeTypeViewModel viewModel && viewModel.CanEditValue())
            {
                viewModel.EditValue(null);
            }
        }
    }
}
