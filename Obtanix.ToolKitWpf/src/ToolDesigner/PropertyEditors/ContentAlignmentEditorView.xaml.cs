/*
 * Code-behind for an alignment editor: the button focuses the text box and opens a popup, and
 * picking an alignment commits the picker's current alignment as selected and closes the popup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public partial class ContentAlignmentEditorView : UserControl
    {
        public ContentAlignmentEditorView()
        {
            InitializeComponent();
        }

        private void _openPopupButton_Click(object sender, RoutedEventArgs e)
        {
            _textBox.Focus();
            _popup.IsOpen = true;
        }

        private void OnAlignmentSelected()
        {
            _alignmentPicker.SelectedAlignment = _alignmentPicker.CurrentAlignment;
            _popup.IsOpen = false;
        }
    }
}
