/*
 * Passes the connection panel's Connect and Cancel button clicks to its ConnectionPanelViewModel
 * data context.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for ConnectionPanelView.xaml: the network selection of a
    /// ConnectionPanelViewModel, with Connect and Cancel.
    /// </summary>
    public partial class ConnectionPanelView : UserControl
    {
        public ConnectionPanelView()
        {
            InitializeComponent();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Connect is called only after CanConnect agrees; with any other data context, the
            // click does nothing.
            if (DataContext is ConnectionPanelViewModel viewModel && viewModel.CanConnect())
            {
                viewModel.Connect();
            }
        }

        /// <summary>
        /// The null-conditional call makes Cancel do nothing when the data context is not the panel
        /// view model.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ConnectionPanelViewModel)?.CancelConnection();
        }
    }
}
