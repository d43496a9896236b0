/*
 * Dialog window that closes as accepted when OK is clicked, giving its caller a true dialog
 * result.
 */
using System.Windows;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class FoldersView : CustomWindow
    {
        #region Constructors

        public FoldersView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        #endregion
    }
}
