/*
 * Provides the Windows Forms dialog behind IWizardUI: a header band with a step title, a subtitle
 * and an image, one swappable content panel, and Next and Cancel buttons along the bottom. Callers
 * drive it by swapping content with SwitchPanel, setting button state and text, and subscribing to
 * the button click events. The designer-placed message panel fills the content area first, and
 * every later panel inherits its bounds.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.Wizard
{
	/// <summary>
	/// Encapsulates the user interface of the wizard.
	/// </summary>
	public class WizardUI : Form, IWizardUI
	{
		#region Private Member Fields
        private Control _currentPanel;
		private System.ComponentModel.IContainer components;
        private Separator _separator;
        private MessagePanel _messagePanel;
        private Button _cancelButton;
        private Button _nextButton;
        private Panel panel1;
        private PictureBox _iconPictureBox;
        private PictureBox _sidBuilderWatermarkPictureBox;
        private Label _stepTitleLabel;
        private Label _stepSubtitleLabel;
        private Panel panel2;
		#endregion

		#region Public Constructors

		public WizardUI(string caption, Image wizardImage)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

            this.Text = caption;
            // The designer message panel is the starting content panel, so the first SwitchPanel
            // call copies its bounds.
            _currentPanel = _messagePanel;
            _iconPictureBox.Image = wizardImage;
        }
		#endregion

		#region IWizardUI Implementation
        public bool NextButtonEnabled
        {
            get { return _nextButton.Enabled; }
            set { _nextButton.Enabled = value; }
        }

        public bool CancelButtonEnabled
        {
            get { return _cancelButton.Enabled; }
            set { _cancelButton.Enabled = value; }
        }

        public string NextButtonText
        {
            get { return _nextButton.Text; }
            set { _nextButton.Text = value; }
        }

        public void NextButtonPerformClick()
        {
            _nextButton.PerformClick();
        }

        public bool CancelButtonVisible
        {
            get { return _cancelButton.Visible; }
            set { _cancelButton.Visible = value; }
        }

        public void SwitchPanel(Control panel, string title, string subtitle)
        {
            // The incoming panel takes the outgoing panel's bounds and is anchored on all four
            // sides, so it fills the same area and resizes with the form. The outgoing panel is
            // only removed from Controls, not disposed, so the same panel can be shown again
            // later.
            Rectangle rect = _currentPanel.Bounds;
            this.Controls.Remove(_currentPanel);
            _currentPanel = panel;
            _currentPanel.Bounds = rect;
            _currentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | 
                AnchorStyles.Left | AnchorStyles.Right;
            this.Controls.Add(_currentPanel);

            _stepTitleLabel.Text = title;
            _stepSubtitleLabel.Text = subtitle;
            
            // Refresh repaints at once, so the new panel and labels show even if the caller then
            // blocks the UI thread.
            this.Refresh();
            _currentPanel.Focus();
        }

        public Control CurrentPanel
        {
            get { return _currentPanel; }
        }

        public event EventHandler NextButtonClicked
        {
            // Handlers go straight onto the button's Click event, so removal needs a delegate
            // equal to the one added.
            add
            {
                _nextButton.Click += value;
            }
            remove
            {
                _nextButton.Click -= value;
            }
        }

        public event EventHandler CancelButtonClicked
        {
            add
            {
                _cancelButton.Click += value;
            }
            remove
            {
                _cancelButton.Click -= value;
            }
        }

        public void ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The form owns the message box, and the application's product name is its caption.
            MessageBox.Show(this, text, Application.ProductName, buttons, icon);
        }

        public void ShowBusyState()
        {
            this.Cursor = Cursors.WaitCursor;
        }

        public void ShowReadyState()
        {
            this.Cursor = Cursors.Default;
        }
        #endregion


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Panels already removed by SwitchPanel are no longer child controls, so base.Dispose
			// does not reach them and their owner must dispose them.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._cancelButton = new System.Windows.Forms.Button();
            this._nextButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this._stepSubtitleLabel = new System.Windows.Forms.Label();
            this._stepTitleLabel = new System.Windows.Forms.Label();
            this._iconPictureBox = new System.Windows.Forms.PictureBox();
            this._sidBuilderWatermarkPictureBox = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this._separator = new Obtanix.SidBuilder.Wizard.Separator();
            this._messagePanel = new Obtanix.SidBuilder.Wizard.MessagePanel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._sidBuilderWatermarkPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.Location = new System.Drawing.Point(418, 334);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 11;
            this._cancelButton.Text = "&Cancel";
            // 
            // _nextButton
            // 
            this._nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._nextButton.Location = new System.Drawing.Point(498, 334);
            this._nextButton.Name = "_nextButton";
            this._nextButton.Size = new System.Drawing.Size(75, 23);
            this._nextButton.TabIndex = 10;
            this._nextButton.Text = "&Next >";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.panel1.Controls.Add(this._stepSubtitleLabel);
            this.panel1.Controls.Add(this._stepTitleLabel);
            this.panel1.Controls.Add(this._iconPictureBox);
            this.panel1.Controls.Add(this._sidBuilderWatermarkPictureBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(592, 62);
            this.panel1.TabIndex = 15;
            // 
            // _stepSubtitleLabel
            // 
            this._stepSubtitleLabel.AutoSize = true;
            this._stepSubtitleLabel.BackColor = System.Drawing.Color.Transparent;
            this._stepSubtitleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._stepSubtitleLabel.Location = new System.Drawing.Point(35, 34);
            this._stepSubtitleLabel.Name = "_stepSubtitleLabel";
            this._stepSubtitleLabel.Size = new System.Drawing.Size(68, 13);
            this._stepSubtitleLabel.TabIndex = 18;
            this._stepSubtitleLabel.Text = "SubtitleLabel";
            // 
            // _stepTitleLabel
            // 
            this._stepTitleLabel.AutoSize = true;
            this._stepTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._stepTitleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._stepTitleLabel.Location = new System.Drawing.Point(7, 6);
            this._stepTitleLabel.Name = "_stepTitleLabel";
            this._stepTitleLabel.Size = new System.Drawing.Size(78, 16);
            this._stepTitleLabel.TabIndex = 17;
            this._stepTitleLabel.Text = "TitleLabel";
            // 
            // _iconPictureBox
            // 
            this._iconPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._iconPictureBox.BackColor = System.Drawing.Color.White;
            this._iconPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._iconPictureBox.Location = new System.Drawing.Point(535, 5);
            this._iconPictureBox.Name = "_iconPictureBox";
            this._iconPictureBox.Size = new System.Drawing.Size(50, 50);
            this._iconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._iconPictureBox.TabIndex = 16;
            this._iconPictureBox.TabStop = false;
            // 
            // _sidBuilderWatermarkPictureBox
            // 
            this._sidBuilderWatermarkPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._sidBuilderWatermarkPictureBox.Image = global::Obtanix.SidBuilder.Properties.Resources.SidBuilderBW_128x128;
            this._sidBuilderWatermarkPictureBox.Location = new System.Drawing.Point(418, -16);
            this._sidBuilderWatermarkPictureBox.Name = "_toolKitWatermarkPictureBox";
            this._sidBuilderWatermarkPictureBox.Size = new System.Drawing.Size(128, 128);
            this._sidBuilderWatermarkPictureBox.TabIndex = 16;
            this._sidBuilderWatermarkPictureBox.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 62);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(592, 1);
            this.panel2.TabIndex = 16;
            // 
            // _separator
            // 
            this._separator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._separator.Location = new System.Drawing.Point(5, 323);
            this._separator.Name = "_separator";
            this._separator.Size = new System.Drawing.Size(582, 2);
            this._separator.TabIndex = 14;
            this._separator.TabStop = false;
            // 
            // _messagePanel
            // 
            this._messagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)); 
            this._messagePanel.ButtonClickEventHandler = null; 
            this._messagePanel.ButtonEnabled = true; 
            this._messagePanel.ButtonText = ""; 
            this._messagePanel.Location = new System.Drawing.Point(12, 74); 
            this._messagePanel.Message = ""; 
            this._messagePanel.Name = "_messagePanel"; 
            this._messagePanel.Size = new System.Drawing.Size(568, 239); 
            this._messagePanel.TabIndex = 12; 
            // 
            // WizardUI
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(592, 366);
            this.ControlBox = false;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this._separator);
            this.Controls.Add(this._messagePanel);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._nextButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(550, 350);
            this.Name = "WizardUI";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WizardUI";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._sidBuilderWatermarkPictureBox)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

	}
}
