/*
 * Code-behind for a CustomWindow dialog that only loads its XAML content.
 */
namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class LocalizationView : CustomWindow
    {
        #region Constructors

        public LocalizationView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
