using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Wizard panel of the settings load: the device has saving values disabled; shows why, the
    /// confirmation the device asks for and how to go on (a SaveValuesDisabledViewModel).
    /// </summary>
    public partial class SaveValuesDisabledView : UserControl
    {
        public SaveValuesDisabledView()
        {
            InitializeComponent();
        }
    }
}
