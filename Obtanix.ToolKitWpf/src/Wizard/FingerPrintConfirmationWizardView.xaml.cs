/*
 * Code-behind for the fingerprint confirmation panel; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    public partial class FingerPrintConfirmationWizardView : UserControl
    {
        public FingerPrintConfirmationWizardView()
        {
            InitializeComponent();
        }
    }
}
