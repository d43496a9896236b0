/*
 * Lets the user pick a file path through an open or save dialog, shows it in a path-trimming
 * label, and raises FileNameChanged when a path is accepted. Callers set FileFilter,
 * InitialDirectory and DialogType before the browse button is clicked. The label text is the only
 * store for the selected path, which FileNameSelected reads back. Errors shown by ShowErrorMessage
 * stay visible until the next completed browse clears them.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Obtanix.SidBuilder.Wizard {
	public class FileSelectionPanel : System.Windows.Forms.UserControl {
        public enum FileDialogType {
			OpenFile,
			SaveFile
		}

        /// <summary>
        /// Raised with no arguments once the label holds the new path, both after a completed
        /// browse and when FileNameSelected is given an existing file.
        /// </summary>
        public event FileSelectionEventHandler FileNameChanged;

        public FileSelectionPanel() {
			InitializeComponent();
            _orientableLabel1.BackColor = SystemColors.ControlLightLight;
            _orientableLabel1.TextFormat = OrientableLabel.StringFormats.NoWrap;
            // Copying the message label's anchor (top, left and right) makes the path label
            // stretch horizontally with the panel, as the message does.
            _orientableLabel1.Anchor = _messageLabel.Anchor;
		}

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            _browseButton = new System.Windows.Forms.Button();
            _messageLabel = new System.Windows.Forms.Label();
            _errorLabel = new System.Windows.Forms.Label();
            _errorImageLabel = new System.Windows.Forms.Label();
            _orientableLabel1 = new OrientableLabel();
            _defaultDirCheckBox = new System.Windows.Forms.CheckBox();
            SuspendLayout();
            // 
            // _browseButton
            // 
            _browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _browseButton.Location = new System.Drawing.Point(272, 88);
            _browseButton.Name = "_browseButton";
            _browseButton.TabIndex = 1;
            _browseButton.Text = "&Browse...";
            _browseButton.Click += new System.EventHandler(_browseButton_Click);
            // 
            // _messageLabel
            // 
            _messageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _messageLabel.Location = new System.Drawing.Point(8, 16);
            _messageLabel.Name = "_messageLabel";
            _messageLabel.Size = new System.Drawing.Size(256, 64);
            _messageLabel.TabIndex = 2;
            _messageLabel.Text = "Click browse to select a file.";
            _messageLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // _errorLabel
            // 
            _errorLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _errorLabel.Location = new System.Drawing.Point(48, 155);
            _errorLabel.Name = "_errorLabel";
            _errorLabel.Size = new System.Drawing.Size(296, 100);
            _errorLabel.TabIndex = 3;
            // 
            // _errorImageLabel
            // 
            _errorImageLabel.Location = new System.Drawing.Point(8, 155);
            _errorImageLabel.Name = "_errorImageLabel";
            _errorImageLabel.Size = new System.Drawing.Size(32, 32);
            _errorImageLabel.TabIndex = 4;
            // 
            // _orientableLabel1
            // 
            _orientableLabel1.Location = new System.Drawing.Point(8, 88);
            _orientableLabel1.Name = "orientableLabel1";
            _orientableLabel1.Size = new System.Drawing.Size(256, 23);
            _orientableLabel1.TabIndex = 6;
            _orientableLabel1.TextAlign = ContentAlignment.MiddleLeft;
            _orientableLabel1.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _orientableLabel1.TextTrimming = StringTrimming.EllipsisPath;
            _orientableLabel1.UseMnemonic = false;
            // 
            // _defaultDirCheckBox
            // 
            _defaultDirCheckBox.Location = new System.Drawing.Point(32, 116);
            _defaultDirCheckBox.Name = "_defaultDirCheckBox";
            _defaultDirCheckBox.Size = new System.Drawing.Size(312, 30);
            _defaultDirCheckBox.TabIndex = 5;
            _defaultDirCheckBox.Text = "Set selected directory as default directory";
            // 
            // FileSelectionPanel
            // 
            Controls.Add(_defaultDirCheckBox);
            Controls.Add(_orientableLabel1);
            Controls.Add(_errorImageLabel);
            Controls.Add(_errorLabel);
            Controls.Add(_messageLabel);
            Controls.Add(_browseButton);
            Name = "FileSelectionPanel";
            Size = new System.Drawing.Size(360, 264);
            ResumeLayout(false);

		}

		/// <summary>
		/// Null or empty is stored as given without raising FileNameChanged; a non-empty path to a
		/// file that does not exist empties the label, also without the event.
		/// </summary>
		public string FileNameSelected {
			get { return _orientableLabel1.Text; }
			set {
				if(!string.IsNullOrEmpty(value))
				{
					// only accept the file if it exists
					if(!File.Exists(value))
					{
						_orientableLabel1.Text = string.Empty;
						return;
					}

					// Raised after the label is updated, so handlers reading FileNameSelected
					// here see the new value.
					_orientableLabel1.Text = value;
					FileNameChanged?.Invoke();
					return;
				}
				_orientableLabel1.Text = value;
			}
		}
		
		public string FileFilter {
			set { _fileFilter = value; }
		}

        /// <summary>
        /// Specifies the initial directory to display.
        /// </summary>
        /// <see cref="System.IO.Directory"/>
        public string InitialDirectory {
            get { return _initialDirectory; }
            set { _initialDirectory = value; }
        }

        /// <summary>
        /// If this is never set, the field keeps the first member, OpenFile, so the browse button
        /// opens an OpenFileDialog.
        /// </summary>
        public FileDialogType DialogType {
			set { _dialogType = value; }
		}

		public string Message {
			get	{ return _messageLabel.Text; }
			set { _messageLabel.Text = value; }
		}

        /// <summary>
        /// Only reflects the check box; nothing in this panel reads it.
        /// </summary>
        public bool UseAsDefaultDirectory {
            get { return _defaultDirCheckBox.Checked; }
            set { _defaultDirCheckBox.Checked = value; }
        }

        public bool UseAsDefaultDirectoryVisible {
            get { return _defaultDirCheckBox.Visible; }
            set { _defaultDirCheckBox.Visible = value; }
        }

        /// <summary>
        /// Setting FileNameSelected does not clear this text or icon; only a browse that does not
        /// end in Cancel resets them.
        /// </summary>
        public void ShowErrorMessage(string message) {
            _errorLabel.Text = message;
            _errorImageLabel.Image = SystemIcons.Error.ToBitmap();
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

        private void _browseButton_Click(object sender, System.EventArgs e) {
            // An empty or missing stored directory opens the dialog on the Desktop instead.
            var initialDirectory = Directory.Exists(_initialDirectory) ? _initialDirectory : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            if (_dialogType == FileDialogType.OpenFile) {
                var dialog = new OpenFileDialog {
                                                    Filter = _fileFilter, 
                                                    InitialDirectory = initialDirectory
                                                };
                if (dialog.ShowDialog() == DialogResult.Cancel) {
                    return;
                }
                // The path goes straight into the label without the existence check that
                // FileNameSelected applies, so a save dialog can name a file not yet created.
                _orientableLabel1.Text = dialog.FileName;
            }
            else {
                var dialog = new SaveFileDialog {
                                                    Filter = _fileFilter, 
                                                    InitialDirectory = initialDirectory
                                                };
                if(dialog.ShowDialog() == DialogResult.Cancel) {
                    return;
                }
                _orientableLabel1.Text = dialog.FileName;
            }
            // Reached only when the dialog did not return Cancel; earlier error output is cleared
            // before listeners hear of the new path.
            _errorLabel.Text = string.Empty;
            _errorImageLabel.Image = null;

            FileNameChanged?.Invoke();
        }
		
		private string _fileFilter = string.Empty;
        private string _initialDirectory = string.Empty;
		private FileDialogType _dialogType;
		private System.Windows.Forms.Button _browseButton;
        private System.ComponentModel.Container _components;
        private System.Windows.Forms.Label _errorLabel;
        private System.Windows.Forms.Label _errorImageLabel;
        private OrientableLabel _orientableLabel1;
        private System.Windows.Forms.Label _messageLabel;
        private System.Windows.Forms.CheckBox _defaultDirCheckBox;
	}
}
