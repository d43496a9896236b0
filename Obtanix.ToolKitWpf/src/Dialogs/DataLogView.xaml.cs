using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class DataLogView : CustomWindow
    {
        #region Constructors

        public DataLogView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on Loaded, when the ribbon's template children exist.
        /// </summary>
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // Does nothing if the ribbon's first visual child is not a Grid.
            if (VisualTreeHelper.GetChild(sender as DependencyObject, 0) is Grid ribbonGrid)
            {
                // Collapses the top row of that grid to zero height.
                ribbonGrid.RowDefinitions[0].Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Open with a file path (an item of the recent list) reads that file in place of the open
        /// log; without one the user picks the files.
        /// </summary>
        private void OpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is DataLogViewModel viewModel))
            {
                return;
            }
            if (e.Parameter is string fileName && !string.IsNullOrEmpty(fileName))
            {
                viewModel.ReadFile(fileName);
            }
            else
            {
                viewModel.OpenFile();
            }
        }

        #endregion
    }
}
