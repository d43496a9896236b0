using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Wizard panel of the settings load: the confirmation the device asks for before it saves
    /// the values (a SaveValuesDisabledViewModel with only its confirmation message).
    /// </summary>
    public partial class SaveValuesConfirmationView : UserControl
    {
        public SaveValuesConfirmationView()
        {
            InitializeComponent();
        }
    }
}
