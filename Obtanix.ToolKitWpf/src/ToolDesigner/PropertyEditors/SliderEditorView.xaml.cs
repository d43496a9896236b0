/*
 * Code-behind for a slider value editor hosted in a popup: the button focuses the text box and
 * opens the popup, a committed value closes it, and closing copies SliderValue into TickValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for SliderEditorView.xaml
    /// </summary>
    public partial class SliderEditorView : UserControl
    {
        public SliderEditorView()
        {
            InitializeComponent();
        }

        private void _openPopupButton_Click(object sender, RoutedEventArgs e)
        {
            _textBox.Focus();
            _popup.IsOpen = true;
        }

        private void _popup_Closed(object sender, EventArgs e)
        {
            // Every close, however triggered, copies the current slider value to the tick value.
            sliderView.TickValue = sliderView.SliderValue;
        }

        private void OnValueCommitted(object sender, EventArgs e)
        {
            _popup.IsOpen = false;
        }
    }
}
