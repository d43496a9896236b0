/*
 * Code-behind for the about window; its constructor only loads the markup.
 */
using System.Windows;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class AboutView
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
