using System.Windows;

namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class DataLogSourceFileInfoView
    {
        /// <summary>
        /// Shows the file name, times and logged parameters of a data log file
        /// (DataLogSourceFileInfoViewModel).
        /// </summary>
        public DataLogSourceFileInfoView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
