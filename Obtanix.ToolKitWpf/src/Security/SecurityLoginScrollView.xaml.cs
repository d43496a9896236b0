/*
 * ScrollViewer subclass that adds no code of its own; the constructor only loads its markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Security
{
    /// <summary>
    /// Interaction logic for SecurityLoginScrollView.xaml
    /// </summary>
    public partial class SecurityLoginScrollView : ScrollViewer
    {
        public SecurityLoginScrollView()
        {
            InitializeComponent();
        }
    }
}
