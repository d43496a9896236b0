/*
 * Lets the user edit one trend chart's time span, sample rate, plotting style, plots and data log
 * file name. The chart constructor copies the chart's current values into the controls and
 * subscribes to its TrendingEnabledChanged event. After that, each control handler writes its
 * value straight to the chart and shows any exception in a message box. It then reloads the
 * control from the chart, so a rejected value reverts. The data logging controls are disabled
 * while trending is enabled, and Dispose drops the event subscription.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.Trending
{
    internal class TrendPropertiesForm : Form
    {
        #region Constants

        /// <summary>
        /// Shown in place of the exception's own text when a change to the chart throws
        /// OutOfMemoryException.
        /// </summary>
        private const string OutOfMemoryErrorMessage = "There is not enough available memory to make the requested change.";

        #endregion
        
        #region Fields

        /// <summary>
        /// The chart being edited; every handler reads from and writes to it directly, and it stays
        /// null when only the parameterless constructor runs.
        /// </summary>
        private ITrendChart _chart;

        private Label _label4;
        private Label _label8;
        private Label _label9;
        private TextBox _sampleRateTextBox;
        private Separator _plotSeparator;
        private PlotCollectionEditorPanel _plotCollectionEditorPanel;
        private Separator _separator1;
        private Button _sbClose;
        private RadioButton _stripChartRadioButton;
        private RadioButton _oscilloscopeRadioButton;
        private Label _plottingStyleLabel;
        private Separator _dataLoggingSeparator;
        private Label _dataLogNameLabel;
        private Button _dataLogClearButton;
        private TextBox _dataLogFileNameTextBox;
        private TimeSpanSelector _timeSpanSelector;
        
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components;

        #region Constructors

        public TrendPropertiesForm()
        {
            InitializeComponent();

            Icon = Obtanix.ToolKit.Properties.Resources.PropertiesIcon;
        }

        public TrendPropertiesForm(ITrendChart chart)
            : this()
        {
            _chart = chart;

            _plotCollectionEditorPanel.Plots = _chart.Plots;
            _timeSpanSelector.TimeSpan = _chart.TimeSpan;
            // Setting a radio button here raises its CheckedChanged handler, which writes the same
            // style back to the chart, so _chart has to be assigned before these lines.
            _stripChartRadioButton.Checked = (_chart.PlottingStyle == PlottingStyle.StripChart);
            _oscilloscopeRadioButton.Checked = (_chart.PlottingStyle == PlottingStyle.Oscilloscope);
            _sampleRateTextBox.Text = _chart.SampleRate.ToString();

            _dataLogFileNameTextBox.Text = _chart.DataLogFileName;
            _dataLoggingSeparator.Enabled = true;
            // Starts with the data logging controls enabled; later changes follow the chart's
            // TrendingEnabledChanged event, and Clear is enabled only if a file name is already
            // set.
            SetDataLoggingEnabled(true);

            _plottingStyleLabel.Enabled = true;
            _oscilloscopeRadioButton.Enabled = true;
            _stripChartRadioButton.Enabled = true;

            // Keeps the logging controls in step with the chart's trending state; Dispose removes
            // this handler again.
            _chart.TrendingEnabledChanged += TrendingEnabledChanged;
        }

        public TrendPropertiesForm(ITrendChart chart, Plot selectedPlot)
            : this(chart)
        {
            // Runs after the chained constructor has loaded the chart's plots into the panel, so
            // the selection applies to that list.
            _plotCollectionEditorPanel.SelectedPlot = selectedPlot;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guards against running the cleanup twice; removing the handler detaches the form
            // from the chart's event, so the chart no longer holds a reference to it.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }

                    _chart.TrendingEnabledChanged -= TrendingEnabledChanged;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
           this._label4 = new System.Windows.Forms.Label();
            this._label8 = new System.Windows.Forms.Label();
            this._label9 = new System.Windows.Forms.Label();
            this._sampleRateTextBox = new System.Windows.Forms.TextBox();
            this._sbClose = new System.Windows.Forms.Button();
            this._separator1 = new Obtanix.ToolKit.Separator();
            this._plotCollectionEditorPanel = new Obtanix.ToolKit.PlotCollectionEditorPanel();
            this._plotSeparator = new Obtanix.ToolKit.Separator();
            this._stripChartRadioButton = new System.Windows.Forms.RadioButton();
            this._oscilloscopeRadioButton = new System.Windows.Forms.RadioButton();
            this._plottingStyleLabel = new System.Windows.Forms.Label();
            this._dataLoggingSeparator = new Obtanix.ToolKit.Separator();
            this._dataLogNameLabel = new System.Windows.Forms.Label();
            this._dataLogClearButton = new System.Windows.Forms.Button();
            this._dataLogFileNameTextBox = new System.Windows.Forms.TextBox();
            this._timeSpanSelector = new Obtanix.ToolKit.TimeSpanSelector();
            this.SuspendLayout();
            // 
            // _label4
            // 
            this._label4.Location = new System.Drawing.Point(8, 15);
            this._label4.Name = "label4";
            this._label4.Size = new System.Drawing.Size(71, 16);
            this._label4.TabIndex = 25;
            this._label4.Text = "Time Span:";
            this._label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _label8
            // 
            this._label8.Location = new System.Drawing.Point(190, 41);
            this._label8.Name = "label8";
            this._label8.Size = new System.Drawing.Size(72, 16);
            this._label8.TabIndex = 33;
            this._label8.Text = "milliseconds";
            // 
            // _label9
            // 
            this._label9.Location = new System.Drawing.Point(8, 42);
            this._label9.Name = "label9";
            this._label9.Size = new System.Drawing.Size(79, 16);
            this._label9.TabIndex = 32;
            this._label9.Text = "Sample Rate:";
            this._label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _sampleRateTextBox
            // 
            this._sampleRateTextBox.Location = new System.Drawing.Point(86, 39);
            this._sampleRateTextBox.Name = "_sampleRateTextBox";
            this._sampleRateTextBox.Size = new System.Drawing.Size(100, 20);
            this._sampleRateTextBox.TabIndex = 4;
            this._sampleRateTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._sampleRateTextBox.Validated += new System.EventHandler(this._sampleRateTextBox_Validated);
            this._sampleRateTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PositiveIntegerTextBox_KeyPress);
            // 
            // _sbClose
            // 
            this._sbClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._sbClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._sbClose.Location = new System.Drawing.Point(321, 456);
            this._sbClose.Name = "sbClose";
            this._sbClose.Size = new System.Drawing.Size(75, 23);
            this._sbClose.TabIndex = 9;
            this._sbClose.Text = "Close";
            this._sbClose.UseVisualStyleBackColor = true;
            // 
            // _separator1
            // 
            this._separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this._separator1.Location = new System.Drawing.Point(11, 447);
            this._separator1.Name = "separator1";
            this._separator1.Size = new System.Drawing.Size(386, 10);
            this._separator1.TabIndex = 34;
            this._separator1.TabStop = false;
            // 
            // _plotCollectionEditorPanel
            // 
            this._plotCollectionEditorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._plotCollectionEditorPanel.Location = new System.Drawing.Point(16, 151);
            this._plotCollectionEditorPanel.Name = "_plotCollectionEditorPanel";
            this._plotCollectionEditorPanel.Size = new System.Drawing.Size(381, 234);
            this._plotCollectionEditorPanel.TabIndex = 6;
            // 
            // _plotSeparator
            // 
            this._plotSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._plotSeparator.LineColor = System.Drawing.SystemColors.ControlDark;
            this._plotSeparator.Location = new System.Drawing.Point(8, 131);
            this._plotSeparator.Name = "_plotSeparator";
            this._plotSeparator.Size = new System.Drawing.Size(389, 14);
            this._plotSeparator.TabIndex = 29;
            this._plotSeparator.TabStop = false;
            this._plotSeparator.Text = "Plot Properties";
            // 
            // _stripChartRadioButton
            // 
            this._stripChartRadioButton.AutoSize = true;
            this._stripChartRadioButton.Location = new System.Drawing.Point(28, 85);
            this._stripChartRadioButton.Name = "_stripChartRadioButton";
            this._stripChartRadioButton.Size = new System.Drawing.Size(74, 17);
            this._stripChartRadioButton.TabIndex = 59;
            this._stripChartRadioButton.TabStop = true;
            this._stripChartRadioButton.Text = "Strip Chart";
            this._stripChartRadioButton.UseVisualStyleBackColor = true;
            this._stripChartRadioButton.CheckedChanged += new System.EventHandler(this._stripChartRadioButton_CheckedChanged);
            // 
            // _oscilloscopeRadioButton
            // 
            this._oscilloscopeRadioButton.AutoSize = true;
            this._oscilloscopeRadioButton.Location = new System.Drawing.Point(28, 104);
            this._oscilloscopeRadioButton.Name = "_oscilloscopeRadioButton";
            this._oscilloscopeRadioButton.Size = new System.Drawing.Size(85, 17);
            this._oscilloscopeRadioButton.TabIndex = 60;
            this._oscilloscopeRadioButton.TabStop = true;
            this._oscilloscopeRadioButton.Text = "Oscilloscope";
            this._oscilloscopeRadioButton.UseVisualStyleBackColor = true;
            this._oscilloscopeRadioButton.CheckedChanged += new System.EventHandler(this._oscilloscopeRadioButton_CheckedChanged);
            // 
            // _plottingStyleLabel
            // 
            this._plottingStyleLabel.AutoSize = true;
            this._plottingStyleLabel.Location = new System.Drawing.Point(8, 69);
            this._plottingStyleLabel.Name = "_plottingStyleLabel";
            this._plottingStyleLabel.Size = new System.Drawing.Size(71, 13);
            this._plottingStyleLabel.TabIndex = 61;
            this._plottingStyleLabel.Text = "Plotting Style:";
            // 
            // _dataLoggingSeparator
            // 
            this._dataLoggingSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._dataLoggingSeparator.LineColor = System.Drawing.SystemColors.ControlDark;
            this._dataLoggingSeparator.Location = new System.Drawing.Point(9, 391);
            this._dataLoggingSeparator.Name = "_dataLoggingSeparator";
            this._dataLoggingSeparator.Size = new System.Drawing.Size(389, 14);
            this._dataLoggingSeparator.TabIndex = 44;
            this._dataLoggingSeparator.TabStop = false;
            this._dataLoggingSeparator.Text = "Data Logging";
            // 
            // _dataLogNameLabel
            // 
            this._dataLogNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._dataLogNameLabel.Location = new System.Drawing.Point(17, 419);
            this._dataLogNameLabel.Name = "_dataLogNameLabel";
            this._dataLogNameLabel.Size = new System.Drawing.Size(57, 13);
            this._dataLogNameLabel.TabIndex = 54;
            this._dataLogNameLabel.Text = "File Name:";
            this._dataLogNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _dataLogClearButton
            // 
            this._dataLogClearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._dataLogClearButton.Location = new System.Drawing.Point(335, 414);
            this._dataLogClearButton.Name = "_dataLogClearButton";
            this._dataLogClearButton.Size = new System.Drawing.Size(60, 23);
            this._dataLogClearButton.TabIndex = 62;
            this._dataLogClearButton.Text = "Clear";
            this._dataLogClearButton.UseVisualStyleBackColor = true;
            this._dataLogClearButton.Click += new System.EventHandler(this._dataLogClearButton_Click);
            // 
            // _dataLogFileNameTextBox
            // 
            this._dataLogFileNameTextBox.Location = new System.Drawing.Point(80, 415);
            this._dataLogFileNameTextBox.Name = "_dataLogFileNameTextBox";
            this._dataLogFileNameTextBox.Size = new System.Drawing.Size(249, 20);
            this._dataLogFileNameTextBox.TabIndex = 63;
            this._dataLogFileNameTextBox.Leave += new System.EventHandler(this._dataLogFileNameTextBox_Leave);
            this._dataLogFileNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._dataLogFileNameTextBox_KeyPress);
            // 
            // _timeSpanSelector
            // 
            this._timeSpanSelector.Location = new System.Drawing.Point(86, 12);
            this._timeSpanSelector.MaximumSize = new System.Drawing.Size(9000, 21);
            this._timeSpanSelector.MinimumSize = new System.Drawing.Size(180, 21);
            this._timeSpanSelector.Name = "_timeSpanSelector";
            this._timeSpanSelector.Size = new System.Drawing.Size(180, 21);
            this._timeSpanSelector.TabIndex = 64;
            this._timeSpanSelector.TimeSpan = System.TimeSpan.Parse("00:00:00");
            this._timeSpanSelector.TimeSpanChanged += new System.EventHandler(this._timeSpanSelector_TimeSpanChanged);
            // 
            // TrendPropertiesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 489);
            this.Controls.Add(this._timeSpanSelector);
            this.Controls.Add(this._dataLogFileNameTextBox);
            this.Controls.Add(this._dataLogClearButton);
            this.Controls.Add(this._plottingStyleLabel);
            this.Controls.Add(this._oscilloscopeRadioButton);
            this.Controls.Add(this._stripChartRadioButton);
            this.Controls.Add(this._dataLogNameLabel);
            this.Controls.Add(this._dataLoggingSeparator);
            this.Controls.Add(this._sbClose);
            this.Controls.Add(this._separator1);
            this.Controls.Add(this._plotCollectionEditorPanel);
            this.Controls.Add(this._sampleRateTextBox);
            this.Controls.Add(this._label8);
            this.Controls.Add(this._label9);
            this.Controls.Add(this._plotSeparator);
            this.Controls.Add(this._label4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(402, 362);
            this.Name = "TrendPropertiesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Trending Properties";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void PositiveNumberTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            LimitTextBoxKeys((TextBox)sender, PositiveRealNumberPattern, e);
        }

        private void PositiveIntegerTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            LimitTextBoxKeys((TextBox)sender, PositiveIntegerPattern, e);
        }
        
        private void _timeSpanSelector_TimeSpanChanged(object sender, EventArgs e)
        {
            try
            {
                // A rejected span surfaces as an exception; OutOfMemoryException gets the fixed
                // message, and any other exception shows its own text.
                _chart.TimeSpan = _timeSpanSelector.TimeSpan;
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show(this, OutOfMemoryErrorMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            // Reloads the selector from the chart, so after a failure it shows the span the chart
            // kept rather than the one picked.
            _timeSpanSelector.TimeSpan = _chart.TimeSpan;
        }

        /// <summary>
        /// Runs once the box has passed validation, for example when focus leaves it or Enter moves
        /// to the next control.
        /// </summary>
        private void _sampleRateTextBox_Validated(object sender, EventArgs e)
        {
            try
            {
                // An empty box, or ten digits above Int32.MaxValue such as 9999999999, makes
                // Int32.Parse throw; the message is shown and the text below reverts to the
                // chart's rate.
                _chart.SampleRate = Int32.Parse(((TextBox)sender).Text);
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show(this, OutOfMemoryErrorMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            _sampleRateTextBox.Text = _chart.SampleRate.ToString();
        }

        /// <summary>
        /// Filters a key press by testing the text it would produce against a regex pattern.
        /// Handled starts true, so Enter and Escape are consumed here and never reach the box.
        /// </summary>
        private void LimitTextBoxKeys(TextBox textBox, string pattern, KeyPressEventArgs e)
        {
            e.Handled = true;
            string newText;

            switch (e.KeyChar)
            {
                case (char)Keys.Enter:
                    // Moving focus forward fires the box's validation, which commits the value;
                    // focus then returns to the box with its text selected for the next entry.
                    SelectNextControl(textBox, true, false, true, true);
                    
                    textBox.Focus();
                    textBox.SelectAll();
                    break;

                case (char)Keys.Escape:
                    // Escape restores the text as it was before the last edit.
                    textBox.Undo();
                    break;

                default:
                    // Builds the candidate text by replacing the selection with the typed
                    // character. For example, text 12 with the caret after 1 and key 5 gives 152,
                    // which the digit pattern accepts, while key a gives 1a2 and is rejected.
                    newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
                    newText = newText.Insert(textBox.SelectionStart, e.KeyChar.ToString());
                    
                    // Backspace is let through even though its character makes the candidate fail
                    // the pattern.
                    e.Handled = !(Regex.IsMatch(newText, pattern, RegexOptions.ExplicitCapture) || e.KeyChar == (char)Keys.Back);
                    break;
            }
        }

        private void _stripChartRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Each radio handler sets its partner to the opposite state. That raises the partner's
            // handler once, which finds this button already correct, so the pair settles and both
            // handlers write the same style.
            _oscilloscopeRadioButton.Checked = !_stripChartRadioButton.Checked;
            _chart.PlottingStyle = _oscilloscopeRadioButton.Checked ? PlottingStyle.Oscilloscope : PlottingStyle.StripChart;
        }

        private void _oscilloscopeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            _stripChartRadioButton.Checked = !_oscilloscopeRadioButton.Checked;
            _chart.PlottingStyle = _oscilloscopeRadioButton.Checked ? PlottingStyle.Oscilloscope : PlottingStyle.StripChart;
        }

        private void _dataLogFileNameTextBox_Leave(object sender, EventArgs e)
        {
            SetDataLogFileName(_dataLogFileNameTextBox.Text);
        }

        private void _dataLogFileNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter commits the file name without waiting for focus to leave the box.
            if (e.KeyChar == '\r')
            {
                SetDataLogFileName(_dataLogFileNameTextBox.Text);
            }
        }

        /// <summary>
        /// Shared by Leave, Enter and Clear. A name the chart rejects shows an error, and the box
        /// is then reloaded from the chart, so it reverts to the last accepted name. Clear is
        /// enabled only while the chart holds a non-empty name.
        /// </summary>
        private void SetDataLogFileName(string fileName)
        {
            try
            {
                _chart.DataLogFileName = fileName;
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, "Invalid File Name",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _dataLogClearButton.Enabled = !String.IsNullOrEmpty(_chart.DataLogFileName);
            _dataLogFileNameTextBox.Text = _chart.DataLogFileName;
        }

        private void _dataLogClearButton_Click(object sender, EventArgs e)
        {
            // Sends an empty name through the same path, so the box and the Clear button follow
            // whatever the chart then holds.
            SetDataLogFileName(string.Empty);
        }

        private void SetDataLoggingEnabled(bool enabled)
        {
            _dataLogNameLabel.Enabled = enabled;
            _dataLogFileNameTextBox.Enabled = enabled;
            _dataLogClearButton.Enabled = enabled && !String.IsNullOrEmpty(_chart.DataLogFileName);
        }

        /// <summary>
        /// The logging controls are enabled only while trending is off.
        /// </summary>
        private void TrendingEnabledChanged(bool trendingEnabled)
        {
            SetDataLoggingEnabled(!trendingEnabled);
        }

        #endregion

        #region Fields (static)

        /// <summary>
        /// Escaped because a culture's separator, such as '.', is a regex metacharacter.
        /// </summary>
        private static readonly string NumberDecimalSeparator
            = Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

        /// <summary>
        /// Matches an optional culture positive sign followed by up to ten digits; the empty string
        /// also matches, so a box can be emptied while typing.
        /// </summary>
        private static readonly string PositiveIntegerPattern
            = @"^" + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + @"?\d{0,10}$";

        /// <summary>
        /// Matches an optional sign, an optional integer part ending in the separator, and then
        /// optional digits with an optional exponent made of a sign and up to two digits. With '.',
        /// '+' and '-', it accepts 12., 1.5 and 3e+05.
        /// </summary>
        private static readonly string PositiveRealNumberPattern
            = @"^" + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + @"?(\d{0,10}" + NumberDecimalSeparator + @")?(\d{1,10}([eE][" +
                                                                                               Regex.Escape(NumberFormatInfo.CurrentInfo.NegativeSign)
                                                                                               + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign)
                                                                                               + @"]?\d{0,2})?)?$";

        /// <summary>
        /// Matches up to eight whole digits, optionally followed by the separator and up to three
        /// fractional digits, or the separator with up to three digits alone. With '.', it allows
        /// 12, 12., 12.345 and .5 but not 1.2345.
        /// </summary>
        private static readonly string TimeSpanPattern
            = @"^(\d{0,8}|\d{1,8}" + NumberDecimalSeparator + @"|\d{1,8}" + NumberDecimalSeparator + @"\d{0,3}|" + NumberDecimalSeparator + @"|" + NumberDecimalSeparator + @"\d{1,3})$";

        #endregion
    }
}
