using System.Windows;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class DataLogFileOpenActionView
    {
        /// <summary>
        /// Builds the window from its markup; merge, overlay and cancel are the three choices it
        /// offers (DataLogFileOpenActionViewModel keeps the answer).
        /// </summary>
        public DataLogFileOpenActionView ()
        {
            InitializeComponent ();
        }

        private void MergeClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is DataLogFileOpenActionViewModel viewModel)
            {
                DialogResult = viewModel.Merge();
            }
        }

        private void OverlayClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is DataLogFileOpenActionViewModel viewModel)
            {
                DialogResult = viewModel.Overlay();
            }
        }
    }
}
