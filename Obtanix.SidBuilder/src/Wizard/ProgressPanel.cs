/*
 * Shows a header, a progress bar and a message label. The bar itself is exposed, so callers set
 * its range and value directly.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.Wizard
{
	public class ProgressPanel : UserControl
	{
		public ProgressPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public string HeaderMessage
		{
			// The header label is bottom-aligned, so short headers sit just above the progress
			// bar.
			get {return _headerLabel.Text;}
			set { _headerLabel.Text = value; }
		}

		public string Message
		{
			get {return _messageLabel.Text;}
			set {_messageLabel.Text = value;}
		}

		public ProgressBar ProgressBar
		{
			get { return _progressBar; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_components != null)
				{
					_components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._messageLabel = new System.Windows.Forms.Label();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._headerLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _messageLabel
            // 
            this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._messageLabel.Location = new System.Drawing.Point(18, 136);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(320, 96);
            this._messageLabel.TabIndex = 0;
            // 
            // _progressBar
            // 
            this._progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._progressBar.Location = new System.Drawing.Point(18, 112);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new System.Drawing.Size(325, 23);
            this._progressBar.TabIndex = 1;
            // 
            // _headerLabel
            // 
            this._headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._headerLabel.Location = new System.Drawing.Point(18, 16);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(320, 88);
            this._headerLabel.TabIndex = 2;
            this._headerLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // ProgressPanel
            // 
            this.Controls.Add(this._headerLabel);
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._messageLabel);
            this.Name = "ProgressPanel";
            this.Size = new System.Drawing.Size(360, 264);
            this.ResumeLayout(false);

		}
		#endregion


	    private Label _messageLabel;
		private ProgressBar _progressBar;
        private Label _headerLabel;
		private Container _components;
	}
}
