using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.BarChart
{
    public class BarPropertiesForm : Form
    {
        private const string OUT_OF_MEMORY_ERROR_MESSAGE = "There is not enough available memory to make the requested change.";
        /// <summary>
        /// An optional culture positive sign followed by up to 10 digits, e.g. "+123" or "".
        /// "12345678901" and "12a" fail. The sign is escaped because "+" is a regex metacharacter.
        /// The pattern is built once, with the culture current when the type loads.
        /// </summary>
        private static readonly string PositiveIntegerPattern =
            string.Format("^{0}?\\d{{0,10}}$", Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign));

        private BarChart _barChart;
        private BarCollectionEditorPanel _barCollectionEditorPanel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        public BarPropertiesForm()
        {
            InitializeComponent();
        }

        public BarPropertiesForm(BarChart barChart)
            : this()
        {
            _barChart = barChart;

            // The panel edits the chart's own collection, so changes apply to the chart
            // immediately.
            _barCollectionEditorPanel.Bars = _barChart.Bars;
        }

        private void PositiveIntegerTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            LimitTextBoxKeys((TextBox)sender, PositiveIntegerPattern, e);
        }

        /// <summary>
        /// Limits the key presses based on a regular expression pattern.
        /// </summary>
        /// <param name="textBox">TextBox whose text to limit.</param>
        /// <param name="pattern">Regular expression pattern to limit keys based on.</param>
        /// <param name="e">KeyPressEventArgs for text box key press event.</param>
        private void LimitTextBoxKeys(TextBox textBox, string pattern, KeyPressEventArgs e)
        {
            // We are prepared to handle this event and discard the key press if it doesn't pass the "pattern match".
            // The following lines can be adjusted to accomodate standard behavior we are willing to let pass
            // through.

            // Discard the key press by default.
            e.Handled = true;

            switch (e.KeyChar)
            {
                // Handled stays true, so Enter moves focus and is never inserted as text.
                case '\r': // Move to next control (will handle the key press).
                    SelectNextControl(textBox, true, false, true, true);
                    textBox.Focus();
                    textBox.SelectAll();
                    return;
                // Handled stays true, so Esc is not inserted either.
                case (char)27: // The Escape key should pop the last completed edit.
                    textBox.Undo();
                    return;
            }

            // Test against the pattern.
            string textValue = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            // Tests the text as it would read after the key replaces the selection. For "123" with
            // "2" selected, typing "9" tests "193".
            textValue = textValue.Insert(textBox.SelectionStart, e.KeyChar.ToString());
            // Ignore the pattern only for the Backspace key.
            e.Handled = !Regex.IsMatch(textValue, pattern) && e.KeyChar != (char)8;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            _barCollectionEditorPanel = new BarCollectionEditorPanel();
            SuspendLayout();
            // 
            // _barCollectionEditorPanel
            // 
            _barCollectionEditorPanel.Location = new Point(12, 12);
            _barCollectionEditorPanel.Name = "_barCollectionEditorPanel";
            _barCollectionEditorPanel.Size = new Size(558, 280);
            _barCollectionEditorPanel.TabIndex = 41;
            // 
            // BarPropertiesForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(579, 308);
            Controls.Add(_barCollectionEditorPanel);
            Name = "BarPropertiesForm";
            Text = "BarPropertiesForm";
            ResumeLayout(false);
        }

        #endregion
    }
}
