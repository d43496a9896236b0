/*
 * Wraps a list box under a message label with an optional image to its left, and exposes the
 * list's items and selection directly so callers work with the inner ListBox collections.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Obtanix.SidBuilder.Wizard {
	public class ListBoxPanel : System.Windows.Forms.UserControl {
        public ListBoxPanel() {
			InitializeComponent();
            // The designer position and size are saved once, so MessageImage lays out the message
            // from these fixed values rather than from bounds it may already have shifted.
            _msgLblBaseLocation = _messageLabel.Location;
            _msgLblBaseSize = _messageLabel.Size;
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                if(_components != null) {
                   _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            _messageLabel = new System.Windows.Forms.Label();
            _listBox = new System.Windows.Forms.ListBox();
            _imageLabel = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // _messageLabel
            // 
            _messageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _messageLabel.Location = new System.Drawing.Point(15, 16);
            _messageLabel.Name = "_messageLabel";
            _messageLabel.Size = new System.Drawing.Size(328, 34);
            _messageLabel.TabIndex = 7;
            _messageLabel.Text = "Message Text";
            // 
            // _listBox
            // 
            _listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _listBox.FormattingEnabled = true;
            _listBox.HorizontalScrollbar = true;
            _listBox.Location = new System.Drawing.Point(15, 63);
            _listBox.Name = "_listBox";
            _listBox.Size = new System.Drawing.Size(328, 199);
            _listBox.TabIndex = 8;
            // 
            // _imageLabel
            // 
            _imageLabel.ImageAlign = ContentAlignment.TopLeft;
            _imageLabel.Location = new System.Drawing.Point(20, 16);
            _imageLabel.Name = "_imageLabel";
            _imageLabel.Size = new System.Drawing.Size(45, 32);
            _imageLabel.TabIndex = 9;
            // 
            // ListBoxPanel
            // 
            Controls.Add(_listBox);
            Controls.Add(_messageLabel);
            Controls.Add(_imageLabel);
            Name = "ListBoxPanel";
            Size = new System.Drawing.Size(360, 264);
            ResumeLayout(false);
		}

        public string MessageText {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }

        public Image MessageImage {
            get { return _imageLabel.Image; }
            set {
                _imageLabel.Image = value;
                // Example: base X 15 and width 328 with the 45-wide image label give Left 60 and
                // Width 283, the same on every set. The shift uses the label's width, not the
                // image's, so it also applies when value is null.
                _messageLabel.Left = _msgLblBaseLocation.X + _imageLabel.Width;
                _messageLabel.Width = _msgLblBaseSize.Width - _imageLabel.Width;
            }
        }

        public ListBox.ObjectCollection Items {
            get { return _listBox.Items;}
        }

        public ListBox.SelectedObjectCollection SelectedItems {
            get { return _listBox.SelectedItems; }
        }

        public object SelectedItem {
            get { return _listBox.SelectedItem; }
            set { _listBox.SelectedItem = value; }
        }

        public int SelectedIndex {
            get { return _listBox.SelectedIndex; }
            set { _listBox.SelectedIndex = value; }
        }

        public ListBox.SelectedIndexCollection SelectedIndices {
            get { return _listBox.SelectedIndices; }
        }

        private System.ComponentModel.Container _components;
		private readonly Point _msgLblBaseLocation;
        private readonly Size _msgLblBaseSize;
		
        private ListBox _listBox;
        private Label _imageLabel;
        private Label _messageLabel;
    }
}
