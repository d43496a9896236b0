/*
 * Code-behind for a WPF user control; its constructor only loads the XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Interaction logic for FileSelectionView.xaml
    /// </summary>
    public partial class FileSelectionView : UserControl
    {
        public FileSelectionView()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
