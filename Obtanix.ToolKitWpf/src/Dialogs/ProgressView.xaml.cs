/*
 * Code-behind for a CustomWindow subclass whose constructor only builds the content declared in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : CustomWindow
    {
        public ProgressView()
        {
            // Without this call, the controls and named elements declared in the XAML are never
            // created.
            this.InitializeComponent();
        }
    }
}
