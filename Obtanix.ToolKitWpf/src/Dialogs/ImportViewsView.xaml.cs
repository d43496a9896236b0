/*
 * Code-behind for a CustomWindow dialog that only loads its XAML content.
 */
namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class ImportViewsView : CustomWindow
    {
        #region Constructors

        public ImportViewsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
