/*
 * Lets the user edit the plots of a PlotCollection in a WinForms panel. A list box shows the
 * plots; selecting one fills and enables the name, label, color, interpolation, sample and scale
 * controls, and clearing the selection empties and disables them. Each editor event writes
 * straight back to the selected Plot, and label and color edits also call PlotChanged on the
 * collection. The panel listens to the selected plot's ScaleChanged event to refresh the scale
 * boxes, and first removes its handler from every plot in the collection. Text boxes check each
 * keystroke with a regex against the text it would produce, and scale values are parsed only after
 * SingleConverter validation passes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.Trending
{
	internal class PlotCollectionEditorPanel : System.Windows.Forms.UserControl
	{
		public PlotCollectionEditorPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public PlotCollectionEditorPanel(PlotCollection plots)
			: this()
		{
			// The list box gets the collection; every editor starts disabled from the designer
			// settings until a plot is selected.
			Plots = plots;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (_components != null))
			{
				_components.Dispose();
			}
			// Runs even when disposing is false, so plots that outlive the panel no longer hold a
			// handler pointing at it.
			UnsubscribeScaleChanged();
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Built once from the current culture's signs and decimal separator, and it accepts
		/// partial entries so each keystroke toward a number passes. With "." as separator, "-",
		/// "12.", "12", "1e5" and "1.5e-" all match, while "1.2.3" does not.
		/// </summary>
		static readonly string RealNumberPattern = "^" +
			"[" + /* Start of optional + or - sign */ Regex.Escape(NumberFormatInfo.CurrentInfo.NegativeSign) + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + "]?" +
			/* End of optional + or - sign   Start of optional integer part */ "(\\d{0,10}" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?" +
			/* End of optional integer part   Start of optional fractional part */ "(\\d{1,10}(" + /* Start of optional exponent part */ "[eE][" + Regex.Escape(NumberFormatInfo.CurrentInfo.NegativeSign) + Regex.Escape(NumberFormatInfo.CurrentInfo.PositiveSign) + "]?\\d{0,2})?)?" +
			"$";
		private PlotCollection _plots;
		private Button _removeButton;
		private TextBox _scaleLowTextBox;
		private TextBox _scaleHighTextBox;
		private Separator _scaleSeparator;
		private System.Windows.Forms.Label _label3;
		private CheckBox _showSamplesCheckBox;
		private PlotListBox _plotListBox;
		private CheckBox _autoScaleCheckBox;
		private OrientableLabel _scaleLowLabel;
		private Button _colorButton;
		private OrientableLabel _colorLabel;
		private OrientableLabel _colorIdLabel;
		private OrientableLabel _scaleHighLabel;
		private TextBox _labelTextBox;
		private OrientableLabel _labelLabel;
		private OrientableLabel _nameIdLabel;
		private OrientableLabel _nameLabel;
		private CheckBox _interpolateCheckBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components;

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._removeButton = new System.Windows.Forms.Button();
			this._scaleLowTextBox = new System.Windows.Forms.TextBox();
			this._scaleHighTextBox = new System.Windows.Forms.TextBox();
			this._scaleSeparator = new Separator();
			this._label3 = new System.Windows.Forms.Label();
			this._showSamplesCheckBox = new System.Windows.Forms.CheckBox();
			this._plotListBox = new PlotListBox();
			this._autoScaleCheckBox = new System.Windows.Forms.CheckBox();
			this._scaleLowLabel = new OrientableLabel();
			this._scaleHighLabel = new OrientableLabel();
			this._colorButton = new System.Windows.Forms.Button();
			this._colorLabel = new OrientableLabel();
			this._colorIdLabel = new OrientableLabel();
			this._labelTextBox = new System.Windows.Forms.TextBox();
			this._labelLabel = new OrientableLabel();
			this._nameIdLabel = new OrientableLabel();
			this._nameLabel = new OrientableLabel();
			this._interpolateCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// removeButton
			// 
			this._removeButton.Enabled = false;
			this._removeButton.Location = new System.Drawing.Point(40, 208);
			this._removeButton.Name = "_removeButton";
			this._removeButton.Size = new System.Drawing.Size(80, 23);
			this._removeButton.TabIndex = 8;
			this._removeButton.Text = "Remove Plot";
			this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
			// 
			// scaleLowTextBox
			// 
			this._scaleLowTextBox.Enabled = false;
			this._scaleLowTextBox.Location = new System.Drawing.Point(208, 208);
			this._scaleLowTextBox.Name = "_scaleLowTextBox";
			this._scaleLowTextBox.Size = new System.Drawing.Size(70, 20);
			this._scaleLowTextBox.TabIndex = 7;
			this._scaleLowTextBox.TextAlign = HorizontalAlignment.Right;
			this._scaleLowTextBox.Validated += new System.EventHandler(this._scaleLowTextBox_Validated);
			this._scaleLowTextBox.KeyPress += new KeyPressEventHandler(NumberTextBox_KeyPress);
			this._scaleLowTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._scaleLowTextBox_Validating);
			// 
			// scaleHighTextBox
			// 
			this._scaleHighTextBox.Enabled = false;
			this._scaleHighTextBox.Location = new System.Drawing.Point(208, 184);
			this._scaleHighTextBox.Name = "_scaleHighTextBox";
			this._scaleHighTextBox.Size = new System.Drawing.Size(70, 20);
			this._scaleHighTextBox.TabIndex = 6;
			this._scaleHighTextBox.TextAlign = HorizontalAlignment.Right;
			this._scaleHighTextBox.Validated += new System.EventHandler(this._scaleHighTextBox_Validated);
			this._scaleHighTextBox.KeyPress += new KeyPressEventHandler(NumberTextBox_KeyPress);
			this._scaleHighTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._scaleHighTextBox_Validating);
			// 
			// scaleSeparator
			// 
			this._scaleSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this._scaleSeparator.LineColor = System.Drawing.SystemColors.ControlDark;
			this._scaleSeparator.Location = new System.Drawing.Point(160, 136);
			this._scaleSeparator.Name = "_scaleSeparator";
			this._scaleSeparator.Size = new System.Drawing.Size(232, 14);
			this._scaleSeparator.TabIndex = 51;
			this._scaleSeparator.TabStop = false;
			this._scaleSeparator.Text = "Scale";
			// 
			// label3
			// 
			this._label3.Location = new System.Drawing.Point(0, 0);
			this._label3.Name = "label3";
			this._label3.Size = new System.Drawing.Size(88, 16);
			this._label3.TabIndex = 50;
			this._label3.Text = "Plots";
			// 
			// showSamplesCheckBox
			// 
			this._showSamplesCheckBox.Enabled = false;
			this._showSamplesCheckBox.Location = new System.Drawing.Point(266, 74);
			this._showSamplesCheckBox.Name = "_showSamplesCheckBox";
			this._showSamplesCheckBox.Size = new System.Drawing.Size(102, 24);
			this._showSamplesCheckBox.TabIndex = 3;
			this._showSamplesCheckBox.Text = "Show Samples";
			this._showSamplesCheckBox.CheckedChanged += new System.EventHandler(this._showSamplesCheckBox_CheckedChanged);
			// 
			// plotListBox
			// 
			this._plotListBox.BackColor = System.Drawing.SystemColors.Window;
			this._plotListBox.Location = new System.Drawing.Point(0, 16);
			this._plotListBox.Name = "_plotListBox";
			this._plotListBox.SelectedItem = null;
			this._plotListBox.Size = new System.Drawing.Size(152, 186);
			this._plotListBox.TabIndex = 0;
			this._plotListBox.SelectedIndexChanged += new System.EventHandler(this._plotListBox_SelectedIndexChanged);
			// 
			// autoScaleCheckBox
			// 
			this._autoScaleCheckBox.Enabled = false;
			this._autoScaleCheckBox.Location = new System.Drawing.Point(176, 160);
			this._autoScaleCheckBox.Name = "_autoScaleCheckBox";
			this._autoScaleCheckBox.Size = new System.Drawing.Size(81, 24);
			this._autoScaleCheckBox.TabIndex = 5;
			this._autoScaleCheckBox.Text = "Automatic";
			this._autoScaleCheckBox.CheckedChanged += new System.EventHandler(this._autoScaleCheckBox_CheckedChanged);
			// 
			// scaleLowLabel
			// 
			this._scaleLowLabel.Enabled = false;
			this._scaleLowLabel.Location = new System.Drawing.Point(176, 208);
			this._scaleLowLabel.Name = "_scaleLowLabel";
			this._scaleLowLabel.Size = new System.Drawing.Size(32, 20);
			this._scaleLowLabel.TabIndex = 49;
			this._scaleLowLabel.Text = "Low:";
			this._scaleLowLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._scaleLowLabel.UseMnemonic = false;
			// 
			// scaleHighLabel
			// 
			this._scaleHighLabel.Enabled = false;
			this._scaleHighLabel.Location = new System.Drawing.Point(176, 184);
			this._scaleHighLabel.Name = "_scaleHighLabel";
			this._scaleHighLabel.Size = new System.Drawing.Size(32, 20);
			this._scaleHighLabel.TabIndex = 48;
			this._scaleHighLabel.Text = "High:";
			this._scaleHighLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._scaleHighLabel.UseMnemonic = false;
			//
			// colorButton
			// 
			this._colorButton.Enabled = false;
			this._colorButton.Location = new System.Drawing.Point(232, 104);
			this._colorButton.Name = "_colorButton";
			this._colorButton.Size = new System.Drawing.Size(64, 23);
			this._colorButton.TabIndex = 4;
			this._colorButton.Text = "Change...";
			this._colorButton.Click += new System.EventHandler(this._colorButton_Click);
			// 
			// colorLabel
			// 
			this._colorLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._colorLabel.Enabled = false;
			this._colorLabel.Location = new System.Drawing.Point(200, 104);
			this._colorLabel.Name = "_colorLabel";
			this._colorLabel.Size = new System.Drawing.Size(20, 20);
			this._colorLabel.TabIndex = 54;
			this._colorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._colorLabel.UseMnemonic = false;
			// 
			// colorIdLabel
			// 
			this._colorIdLabel.Enabled = false;
			this._colorIdLabel.Location = new System.Drawing.Point(160, 104);
			this._colorIdLabel.Name = "_colorIdLabel";
			this._colorIdLabel.Size = new System.Drawing.Size(40, 20);
			this._colorIdLabel.TabIndex = 55;
			this._colorIdLabel.Text = "Color:";
			this._colorIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._colorIdLabel.UseMnemonic = false;
			// 
			// LabelTextBox
			// 
			this._labelTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this._labelTextBox.Enabled = false;
			this._labelTextBox.Location = new System.Drawing.Point(200, 48);
			this._labelTextBox.Name = "_labelTextBox";
			this._labelTextBox.Size = new System.Drawing.Size(168, 20);
			this._labelTextBox.TabIndex = 1;
			this._labelTextBox.KeyPress += new KeyPressEventHandler(this._labelTextBox_KeyPress);
			this._labelTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._labelTextBox_Validating);
			// 
			// labelLabel
			// 
			this._labelLabel.Enabled = false;
			this._labelLabel.Location = new System.Drawing.Point(160, 48);
			this._labelLabel.Name = "_labelLabel";
			this._labelLabel.Size = new System.Drawing.Size(40, 20);
			this._labelLabel.TabIndex = 57;
			this._labelLabel.Text = "Label:";
			this._labelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._labelLabel.UseMnemonic = false;
			// 
			// nameIdLabel
			// 
			this._nameIdLabel.Enabled = false;
			this._nameIdLabel.Location = new System.Drawing.Point(160, 16);
			this._nameIdLabel.Name = "_nameIdLabel";
			this._nameIdLabel.Size = new System.Drawing.Size(40, 20);
			this._nameIdLabel.TabIndex = 58;
			this._nameIdLabel.Text = "Name:";
			this._nameIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._nameIdLabel.UseMnemonic = false;
			// 
			// nameLabel
			// 
			this._nameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this._nameLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this._nameLabel.Enabled = false;
			this._nameLabel.Location = new System.Drawing.Point(200, 16);
			this._nameLabel.Name = "_nameLabel";
			this._nameLabel.Size = new System.Drawing.Size(168, 20);
			this._nameLabel.TabIndex = 59;
			this._nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._nameLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
			this._nameLabel.TextTrimming = StringTrimming.EllipsisCharacter;
			this._nameLabel.UseMnemonic = false;
			// 
			// interpolateCheckBox
			// 
			this._interpolateCheckBox.Enabled = false;
			this._interpolateCheckBox.Location = new System.Drawing.Point(163, 74);
			this._interpolateCheckBox.Name = "_interpolateCheckBox";
			this._interpolateCheckBox.Size = new System.Drawing.Size(83, 24);
			this._interpolateCheckBox.TabIndex = 2;
			this._interpolateCheckBox.Text = "Interpolate";
			this._interpolateCheckBox.CheckedChanged += new System.EventHandler(this._interpolateCheckBox_CheckedChanged);
			// 
			// PlotCollectionEditorPanel
			// 
			this.Controls.Add(this._interpolateCheckBox);
			this.Controls.Add(this._nameLabel);
			this.Controls.Add(this._nameIdLabel);
			this.Controls.Add(this._labelTextBox);
			this.Controls.Add(this._labelLabel);
			this.Controls.Add(this._colorIdLabel);
			this.Controls.Add(this._colorLabel);
			this.Controls.Add(this._colorButton);
			this.Controls.Add(this._removeButton);
			this.Controls.Add(this._scaleLowTextBox);
			this.Controls.Add(this._scaleHighTextBox);
			this.Controls.Add(this._scaleSeparator);
			this.Controls.Add(this._label3);
			this.Controls.Add(this._showSamplesCheckBox);
			this.Controls.Add(this._plotListBox);
			this.Controls.Add(this._autoScaleCheckBox);
			this.Controls.Add(this._scaleLowLabel);
			this.Controls.Add(this._scaleHighLabel);
			this.Name = "PlotCollectionEditorPanel";
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);
			this.Size = new System.Drawing.Size(376, 232);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region Properties
		public PlotCollection Plots
		{
			set
			{
				_plots = value;
				_plotListBox.Items = _plots;
			}
		}
		#endregion
		#region Methods
		private void LimitTextBoxKeys(TextBox textBox, string pattern, KeyPressEventArgs e)
		{
			// Starts as handled so Return and Escape are swallowed; the default branch decides
			// again.
			e.Handled = true;
			switch (e.KeyChar)
			{
				case (char)Keys.Return:
					// Moving focus away and back makes the box run its validation events, which
					// commits the value, and then the text is reselected for further editing.
					SelectNextControl(textBox, true, false, true, true);
					textBox.Focus();
					textBox.SelectAll();
					return;
				case (char)Keys.Escape:
					textBox.Undo();
					return;
				default:
					// Builds the text as it would be after the key replaces the selection, e.g.
					// "1.5" fully selected plus "-" gives "-". Backspace is always let through
					// because its simulated text would not match.
					string text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
					text = text.Insert(textBox.SelectionStart, e.KeyChar.ToString());
					e.Handled = !Regex.IsMatch(text, pattern) && !(e.KeyChar == (char)Keys.Back);
					return;
			}
		}

		/// <summary>
		/// A null selection resets and disables every editor; otherwise the editors are loaded from
		/// the plot.
		/// </summary>
		private void _plotListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Plot plot = _plotListBox.SelectedItem;
			if (plot == null)
			{
				UnsubscribeScaleChanged();
				SetScaleControlsEnable(false);
				_scaleHighTextBox.Text = string.Empty;
				_scaleLowTextBox.Text = string.Empty;
				_nameLabel.Enabled = false;
				_nameLabel.Text = string.Empty;
				_nameIdLabel.Enabled = false;
				_labelLabel.Enabled = false;
				_labelTextBox.Enabled = false;
				_labelTextBox.Text = string.Empty;
				_autoScaleCheckBox.Enabled = false;
				_interpolateCheckBox.Enabled = false;
				_showSamplesCheckBox.Enabled = false;
				_removeButton.Enabled = false;
				_colorButton.Enabled = false;
				_colorIdLabel.Enabled = false;
				_colorLabel.BackColor = Color.Empty;
			}
			else
			{
				_nameLabel.Enabled = true;
				_nameIdLabel.Enabled = true;
				_nameLabel.Text = plot.ParameterName.DisplayName;
				_labelLabel.Enabled = true;
				_labelTextBox.Enabled = true;
				_labelTextBox.Text = plot.Label.ToString();
				_colorIdLabel.Enabled = true;
				_colorLabel.BackColor = plot.Color.DrawingColor;
				_colorButton.Enabled = true;
				_autoScaleCheckBox.Enabled = true;
				_autoScaleCheckBox.Checked = plot.AutoScale;
				_interpolateCheckBox.Enabled = true;
				_interpolateCheckBox.Checked = plot.LinearInterpolate;
				// Scale boxes are editable only while automatic scaling is off.
				SetScaleControlsEnable(!plot.AutoScale);
				_scaleHighTextBox.Text = plot.ScaleHigh.ToString();
				_scaleLowTextBox.Text = plot.ScaleLow.ToString();
				_showSamplesCheckBox.Enabled = true;
				_showSamplesCheckBox.Checked = plot.ShowSamples;
				_removeButton.Enabled = true;
				// Removing first leaves exactly one subscription, on the current plot.
				UnsubscribeScaleChanged();
				plot.ScaleChanged += new EventHandler(ScaleChanged);
			}
		}

		private void _showSamplesCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			SelectedPlot.ShowSamples = _showSamplesCheckBox.Checked;
		}

		private void SetScaleControlsEnable(bool enabled)
		{
			_scaleHighTextBox.Enabled = enabled;
			_scaleLowTextBox.Enabled = enabled;
			_scaleHighLabel.Enabled = enabled;
			_scaleLowLabel.Enabled = enabled;
		}

		private void _autoScaleCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			SelectedPlot.AutoScale = _autoScaleCheckBox.Checked;
			// Reads the flag back from the plot rather than from the check box.
			SetScaleControlsEnable(!SelectedPlot.AutoScale);
		}

		private void _interpolateCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			SelectedPlot.LinearInterpolate = _interpolateCheckBox.Checked;
		}

		private void NumberTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			LimitTextBoxKeys((TextBox)sender, RealNumberPattern, e);
		}

		private void _scaleHighTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Only tries the conversion; a failure cancels the focus change, shows the converter's
			// message and undoes the last edit.
			TextBoxValidating((TextBox)sender, new System.ComponentModel.SingleConverter(), e);
		}
		
		private void _scaleHighTextBox_Validated(object sender, EventArgs e)
		{
			// Validated follows only a Validating that did not cancel, so the text parses here;
			// the box then shows the value the plot holds after assignment.
			SelectedPlot.ScaleHigh = float.Parse(_scaleHighTextBox.Text);
			_scaleHighTextBox.Text = SelectedPlot.ScaleHigh.ToString();
		}

		private void _scaleLowTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			TextBoxValidating((TextBox)sender, new System.ComponentModel.SingleConverter(), e);
		}
		
		private void _scaleLowTextBox_Validated(object sender, EventArgs e)
		{
			SelectedPlot.ScaleLow = float.Parse(_scaleLowTextBox.Text);
			_scaleLowTextBox.Text = SelectedPlot.ScaleLow.ToString();
		}

		/// <summary>
		/// Raised by the selected plot, so the boxes follow scale changes made outside this panel.
		/// </summary>
		private void ScaleChanged(object sender, EventArgs e)
		{
			_scaleHighTextBox.Text = SelectedPlot.ScaleHigh.ToString();
			_scaleLowTextBox.Text = SelectedPlot.ScaleLow.ToString();
		}
		#endregion
		#region User Properties
		/// <summary>
		/// The getter is private, so outside code can set the selection but not read it here.
		/// </summary>
		internal Plot SelectedPlot
		{
			private get
			{
				return _plotListBox.SelectedItem;
			}
			set
			{
				_plotListBox.SelectedItem = value;
			}
		}
		#endregion
		#region Utilities
		private void UnsubscribeScaleChanged()
		{
			if (_plots == null)
				return;
			// Nothing records which plot holds the handler, so it is removed from each plot in the
			// collection.
			foreach (Plot plot in _plots)
				plot.ScaleChanged -= new EventHandler(ScaleChanged);
		}

		private void TextBoxValidating(TextBox textBox, TypeConverter converter, CancelEventArgs eventArgs)
		{
			try
			{
				converter.ConvertFrom(textBox.Text);
			}
			catch (Exception ex)
			{
				eventArgs.Cancel = true;
				textBox.SelectAll();
				MessageBox.Show(this, ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				textBox.Undo();
			}
		}
		#endregion

		private void _removeButton_Click(object sender, System.EventArgs e)
		{
			if (_plotListBox.SelectedItem == null)
				return;
			// Removal goes through the collection rather than the list box.
			_plots.Remove(_plotListBox.SelectedItem);
		}

		private void _colorButton_Click(object sender, System.EventArgs e)
		{
			Plot plot = _plotListBox.SelectedItem;
			if (plot == null)
				return;
			ColorDialog colorDialog = new ColorDialog();
			colorDialog.SolidColorOnly = true;
			colorDialog.Color = plot.Color.DrawingColor;
			if (colorDialog.ShowDialog(this) == DialogResult.OK)
			{
				plot.Color = new SerializableColor(colorDialog.Color);
				_colorLabel.BackColor = colorDialog.Color;
				// The collection is told of the edit after the color is stored.
				_plots.PlotChanged(plot);
			}
		}

		private void _labelTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// "." matches any text holding at least one character other than a newline, so nearly
			// every key is accepted while Return and Escape keep their special handling.
			LimitTextBoxKeys((TextBox)sender, ".", e);
		}

		private void _labelTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Plot plot = _plotListBox.SelectedItem;
			if (plot == null)
				return;
			// The label is committed during Validating and never cancels the focus change.
			plot.Label = new LocalizedString(_labelTextBox.Text);
			_plots.PlotChanged(plot);
		}
	}
}
