using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.SidSelection;

namespace Obtanix.ToolKitWpf.SidSelection
{
    /// <summary>
    /// The dialog choosing a SID specification (WpfUserInteraction shows it for a
    /// SidSpecSelectorViewModel, bound to its SidSpecSelectorPropertiesViewModel).
    /// </summary>
    public partial class SidSpecSelectorView : CustomWindow
    {
        public SidSpecSelectorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dialog is accepted only with a SID read for the specification chosen.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            if ((DataContext as SidSpecSelectorPropertiesViewModel)?.SidDocument != null)
            {
                DialogResult = true;
            }
        }

        private void SidListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OkClick(sender, e);
        }
    }
}
