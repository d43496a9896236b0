/*
 * Wraps a TextBox and a clear button in a dock panel, copying the box's text into the two-way Text
 * property on each change and copying the property back into the box. Clearing, by the button or
 * by Escape, empties Text and puts the focus back into the box with its text selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// A box the search text is typed in, with a button that clears it; Text follows each key.
    /// </summary>
    public class SearchBox : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(SearchBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TextPropertyChanged));

        private readonly TextBox _textBox;

        public SearchBox()
        {
            _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            // Each keystroke writes Text; its change callback then finds the box already holding
            // that text and leaves the box alone.
            _textBox.TextChanged += (sender, e) => Text = _textBox.Text;
            _textBox.KeyDown += TextBoxKeyDown;
            var clearButton = new Button { Content = "\u2715", Width = 20, ToolTip = "Clear", Margin = new Thickness(2, 0, 0, 0) };
            clearButton.Click += (sender, e) => Clear();
            DockPanel.SetDock(clearButton, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(clearButton);
            panel.Children.Add(_textBox);
            Content = panel;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Moves the keyboard focus to the text, all of it selected.
        /// </summary>
        public void SetFocus()
        {
            _textBox.Focus();
            _textBox.SelectAll();
        }

        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var searchBox = (SearchBox)d;
            // A null Text shows as an empty box.
            var text = (string)e.NewValue ?? string.Empty;
            // The comparison avoids writing the box's own text back into it, which would raise
            // TextChanged again.
            if (searchBox._textBox.Text != text)
            {
                searchBox._textBox.Text = text;
            }
        }

        /// <summary>
        /// Escape clears the text.
        /// </summary>
        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Clear();
                e.Handled = true;
            }
        }

        private void Clear()
        {
            // Setting Text empties the box through TextPropertyChanged.
            Text = string.Empty;
            SetFocus();
        }
    }
}
