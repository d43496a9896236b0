/*
 * Code-behind for a progress page; it only builds the controls declared in its XAML.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        #region Constructors

        public ProgressView()
        {
            // Creates the XAML-declared children, so it must run before anything uses them.
            this.InitializeComponent();
        }

        #endregion Constructors
    }
}
