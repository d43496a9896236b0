/*
 * Shows a message beside an icon, with an optional button whose visibility and width follow its
 * text. Button clicks are forwarded to a caller-supplied Action.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.Wizard
{
	public class MessagePanel : UserControl
	{
		public MessagePanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public string Message
		{
			get {return _messageLabel.Text;}
			set {_messageLabel.Text = value;}
		}

		public string ButtonText
		{
			get 
			{
				return _genericButton.Text;
			}

			set
			{
				_genericButton.Text = value;
				// An empty or null text hides the button, so callers hide it by assigning null.
				_genericButton.Visible = !string.IsNullOrEmpty(value);


                // Text can only be measured once the window exists; before that, OnCreateControl
                // repeats the assignment. For example, text measuring 57.3 px gives a width of 58
                // + 10 = 68 px.
                if (Created)
                {
                    float buttonWidth = _genericButton.CreateGraphics().MeasureString(value, _genericButton.Font).Width;
                    _genericButton.Width = (int)Math.Ceiling(buttonWidth) + 10;
                }
			}
		}

		public bool ButtonEnabled
		{
			get { return _genericButton.Enabled; }
			set { _genericButton.Enabled = value; }
		}

		public Action ButtonClickEventHandler
		{
			get { return _buttonClickDelegate; }
			set { _buttonClickDelegate = value; }
		}

		public Icon Icon
		{
			// Stores a bitmap copy of the icon on the label.
			set { _iconLabel.Image = value.ToBitmap(); }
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
            this._iconLabel = new System.Windows.Forms.Label();
            this._messageLabel = new System.Windows.Forms.Label();
            this._genericButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _iconLabel
            // 
            this._iconLabel.Location = new System.Drawing.Point(8, 16);
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new System.Drawing.Size(32, 32);
            this._iconLabel.TabIndex = 0;
            // 
            // _messageLabel
            // 
            this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._messageLabel.Location = new System.Drawing.Point(48, 16);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(304, 192);
            this._messageLabel.TabIndex = 1;
            // 
            // _genericButton
            // 
            this._genericButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._genericButton.Location = new System.Drawing.Point(48, 224);
            this._genericButton.Name = "_genericButton";
            this._genericButton.Size = new System.Drawing.Size(104, 23);
            this._genericButton.TabIndex = 2;
            this._genericButton.Visible = false;
            this._genericButton.Click += new System.EventHandler(this._genericButton_Click);
            // 
            // MessagePanel
            // 
            this.Controls.Add(this._genericButton);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._iconLabel);
            this.Name = "MessagePanel";
            this.Size = new System.Drawing.Size(360, 264);
            this.ResumeLayout(false);

		}
		#endregion

	    protected override void OnCreateControl()
	    {
	    	base.OnCreateControl();
	    	// Re-runs the ButtonText setter now that Created is true, so the button width is
	    	// measured.
	    	ButtonText = ButtonText;
	    }

	    private void _genericButton_Click(object sender, EventArgs e)
        {
            _buttonClickDelegate();
        }


	    private Action _buttonClickDelegate;
        private Label _iconLabel;
        private Label _messageLabel;
        private Button _genericButton;
		private Container _components;
	}
}
