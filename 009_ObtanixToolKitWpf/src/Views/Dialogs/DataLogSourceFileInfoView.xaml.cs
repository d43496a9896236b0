using System.Windows;

namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class DataLogSourceFileInfoView
    {
        /// <summary>
        /// Builds the window from its markup; the file name, times and info are shown in text
        /// blocks declared there.
        /// </summary>
        public DataLogSourceFileInfoView()
        {
            InitializeComponent();
        }
    }
}
