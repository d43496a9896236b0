/*
 * A WPF MenuItem subclass whose contents are built from XAML markup when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Obtanix.ToolKit.Win.Views
{
    /// <summary>
    /// Interaction logic for EditMenuItem.xaml
    /// </summary>
    public partial class EditMenuItem : MenuItem
    {
        public EditMenuItem()
        {
            // Builds the markup-defined children; skipping this leaves a plain, empty menu item.
            InitializeComponent();
        }
    }
}
