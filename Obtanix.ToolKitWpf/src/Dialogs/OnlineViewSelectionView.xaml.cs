/*
 * Selection dialog that closes as accepted either from the OK button or from a double-click on a
 * list item, both setting a true dialog result.
 */
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class OnlineViewSelectionView : CustomWindow
    {
        #region Constructors

        public OnlineViewSelectionView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on an item has the same effect as OK and closes the modal window.
            DialogResult = true;
        }

        #endregion
    }
}
