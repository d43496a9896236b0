/*
 * Dialog window that closes as accepted when OK is clicked, so the caller's ShowDialog returns
 * true.
 */
using System.Windows;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class LocalizationAddInSelectionView : CustomWindow
    {
        #region Constructors

        public LocalizationAddInSelectionView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// OK accepts the add-in chosen.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult closes the modal window with that value as the ShowDialog
            // result.
            DialogResult = true;
        }

        #endregion
    }
}
