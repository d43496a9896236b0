using System.Windows;

namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class DataLogFileOpenActionView
    {
        /// <summary>
        /// Builds the window from its markup; merge, overlay and cancel are the three choices it
        /// offers.
        /// </summary>
        public DataLogFileOpenActionView ()
        {
            InitializeComponent ();
        }
    }
}
