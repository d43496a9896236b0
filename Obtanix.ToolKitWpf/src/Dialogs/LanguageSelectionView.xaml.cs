/*
 * Dialog window that closes as accepted when OK is clicked, so the caller's ShowDialog call
 * returns true.
 */
using System.Windows;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class LanguageSelectionView : CustomWindow
    {
        #region Constructors

        public LanguageSelectionView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes the modal window.
            DialogResult = true;
        }

        #endregion
    }
}
