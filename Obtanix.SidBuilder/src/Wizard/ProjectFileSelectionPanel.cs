/*
 * Lets the user choose between creating a new SID project file and opening an existing one.
 * Choosing Open enables the browse button, the file-name label and the default-directory checkbox.
 * Browsing opens a file dialog that uses the configured filter, and starts in the configured
 * directory or the Desktop if that directory is missing. The FileNameSelected setter accepts only
 * files that exist. The FileNameChanged and CheckChanged events tell the host when the file or the
 * option changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.Utility;

namespace Obtanix.SidBuilder.Wizard
{
	public class ProjectFileSelectionPanel : UserControl
	{
        public event Action FileNameChanged;
        public event Action CheckChanged;

		public ProjectFileSelectionPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            
            _filenameLabel.BackColor = SystemColors.ControlLightLight;
	        _filenameLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;

			// Copies the anchor so the file-name label resizes with the message label.
			_filenameLabel.Anchor = _messageLabel.Anchor;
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
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectFileSelectionPanel));
            this._browseButton = new System.Windows.Forms.Button();
            this._defaultDirCheckBox = new System.Windows.Forms.CheckBox();
            this._newRadioButton = new System.Windows.Forms.RadioButton();
            this._openRadioButton = new System.Windows.Forms.RadioButton();
            this._headerLabel = new System.Windows.Forms.Label();
            this._filenameLabel = new Obtanix.SidBuilder.OrientableLabel();
            this._messageLabel = new Obtanix.SidBuilder.OrientableLabel();
            this.SuspendLayout();
            // 
            // _browseButton
            // 
            this._browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._browseButton.Enabled = false;
            this._browseButton.Location = new System.Drawing.Point(276, 131);
            this._browseButton.Name = "_browseButton";
            this._browseButton.Size = new System.Drawing.Size(75, 23);
            this._browseButton.TabIndex = 1;
            this._browseButton.Text = "&Browse...";
            this._browseButton.Click += new System.EventHandler(this._browseButton_Click);
            // 
            // _defaultDirCheckBox
            // 
            this._defaultDirCheckBox.Enabled = false;
            this._defaultDirCheckBox.Location = new System.Drawing.Point(59, 159);
            this._defaultDirCheckBox.Name = "_defaultDirCheckBox";
            this._defaultDirCheckBox.Size = new System.Drawing.Size(287, 30);
            this._defaultDirCheckBox.TabIndex = 5;
            this._defaultDirCheckBox.Text = "Set selected directory as default directory";
            // 
            // _newRadioButton
            // 
            this._newRadioButton.AutoSize = true;
            this._newRadioButton.Checked = true;
            this._newRadioButton.Location = new System.Drawing.Point(24, 62);
            this._newRadioButton.Name = "_newRadioButton";
            this._newRadioButton.Size = new System.Drawing.Size(163, 17);
            this._newRadioButton.TabIndex = 7;
            this._newRadioButton.TabStop = true;
            this._newRadioButton.Text = "Create a new SID project file.";
            this._newRadioButton.UseVisualStyleBackColor = true;
            this._newRadioButton.CheckedChanged += new System.EventHandler(this._openRadioButton_CheckedChanged);
            // 
            // _openRadioButton
            // 
            this._openRadioButton.AutoSize = true;
            this._openRadioButton.Location = new System.Drawing.Point(24, 83);
            this._openRadioButton.Name = "_openRadioButton";
            this._openRadioButton.Size = new System.Drawing.Size(128, 17);
            this._openRadioButton.TabIndex = 8;
            this._openRadioButton.Text = "Open an existing one.";
            this._openRadioButton.UseVisualStyleBackColor = true;
            this._openRadioButton.CheckedChanged += new System.EventHandler(this._openRadioButton_CheckedChanged);
            // 
            // _headerLabel
            // 
            this._headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._headerLabel.Location = new System.Drawing.Point(24, 12);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(336, 49);
            this._headerLabel.TabIndex = 9;
            this._headerLabel.Text = resources.GetString("_headerLabel.Text");
            // 
            // _filenameLabel
            // 
            this._filenameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._filenameLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._filenameLabel.Enabled = false;
            this._filenameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._filenameLabel.Location = new System.Drawing.Point(44, 131);
            this._filenameLabel.Name = "_filenameLabel";
            this._filenameLabel.Size = new System.Drawing.Size(226, 23);
            this._filenameLabel.TabIndex = 6;
            this._filenameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._filenameLabel.TextFormat = Obtanix.SidBuilder.OrientableLabel.StringFormats.NoWrap;
            this._filenameLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisPath;
            this._filenameLabel.UseMnemonic = false;
            // 
            // _messageLabel
            // 
            this._messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._messageLabel.Enabled = false;
            this._messageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this._messageLabel.Location = new System.Drawing.Point(41, 106);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(229, 22);
            this._messageLabel.TabIndex = 2;
            this._messageLabel.Text = "Click browse to select a file.";
            this._messageLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this._messageLabel.UseMnemonic = false;
            // 
            // ProjectFileSelectionPanel
            // 
            this.Controls.Add(this._headerLabel);
            this.Controls.Add(this._openRadioButton);
            this.Controls.Add(this._newRadioButton);
            this.Controls.Add(this._defaultDirCheckBox);
            this.Controls.Add(this._filenameLabel);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._browseButton);
            this.Name = "ProjectFileSelectionPanel";
            this.Size = new System.Drawing.Size(360, 264);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		public string FileNameSelected
		{
			set
			{
                // A non-empty name always selects Open. If the file exists, the label shows the
                // name and FileNameChanged fires; otherwise the label is cleared and the name is
                // dropped. An empty or null value is assigned directly.
                if (!string.IsNullOrEmpty(value))
                {
                    this._openRadioButton.Checked = true;
                    if (System.IO.File.Exists(value))
                    {
                        this._openRadioButton.Checked = true;
                        _filenameLabel.Text = value;
                        if(FileNameChanged != null)
                            FileNameChanged();
                    }
                    else
                    {
                        _filenameLabel.Text = string.Empty;
                        return;
                    }

                }
			    _filenameLabel.Text = value;
			}

			get
			{
				return _filenameLabel.Text;
			}
		}

		public bool IsOptionChosen
		{
            get
            {
                // True only when one of the two radio buttons is checked.
                return (this.OptionChosen != SidProjectDesignOption.None); 
            }
		}

		public SidProjectDesignOption OptionChosen
		{
            get
            {
                if (this._openRadioButton.Checked)
                    return SidProjectDesignOption.Open;
                else if (this._newRadioButton.Checked)
					return SidProjectDesignOption.New;
                else
                    return SidProjectDesignOption.None;
            }
            set
            {
                // Setting None unchecks both buttons, which leaves IsOptionChosen false.
                this._openRadioButton.Checked = (value == SidProjectDesignOption.Open);
                this._newRadioButton.Checked = (value == SidProjectDesignOption.New);
            }
		}

		public string FileFilter
		{
			set { _fileFilter = value; }
		}

	    public string InitialDirectory
	    {
	        get { return _initialDirectory; }
	        set { _initialDirectory = value; }
	    }

	    public bool DefaultDirectoryCheckBoxEnabled
		{
			get { return _defaultDirCheckBox.Enabled; }
			set { _defaultDirCheckBox.Enabled = value; }
		}

		public bool UseAsDefaultDirectory
		{
			get { return _defaultDirCheckBox.Checked; }
			set { _defaultDirCheckBox.Checked = value; }
		}

		private void _browseButton_Click(object sender, EventArgs e)
		{
            // Falls back to the Desktop when _initialDirectory, empty by default, is not an
            // existing directory.
            var dialog = new OpenFileDialog { Filter = _fileFilter,
				InitialDirectory = System.IO.Directory.Exists(_initialDirectory) ? _initialDirectory :
						Environment.GetFolderPath(Environment.SpecialFolder.Desktop) };

			DialogResult result = dialog.ShowDialog();

			if (result == DialogResult.Cancel)
				return;

            // Passing through the setter applies its existence check before the host is notified.
            FileNameSelected = dialog.FileName;

            if(FileNameChanged != null)
                FileNameChanged();
        }

        /// <summary>
        /// Both radio buttons share this handler, so one switch runs it twice, once for the button
        /// being unchecked and once for the button being checked. CheckChanged therefore fires
        /// twice.
        /// </summary>
        private void _openRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this._filenameLabel.Enabled = this._openRadioButton.Checked;
            this._browseButton.Enabled = this._openRadioButton.Checked;
            this._defaultDirCheckBox.Enabled = this._openRadioButton.Checked;
            this._messageLabel.Enabled = this.OptionChosen == SidProjectDesignOption.Open;
            if (_openRadioButton.Checked)
                FileNameSelected = FileNameSelected;
            else
                FileNameSelected = String.Empty;

            if(CheckChanged != null)
                CheckChanged();
        }

		private Button _browseButton;
        private Container _components;


        private OrientableLabel _filenameLabel;
        private OrientableLabel _messageLabel;
        private CheckBox _defaultDirCheckBox;
        private RadioButton _newRadioButton;
        private RadioButton _openRadioButton;
        private Label _headerLabel;
        private string _fileFilter = String.Empty;
		private string _initialDirectory = String.Empty;

        public enum SidProjectDesignOption
        {
            Open,
            New,
            None
        }

	}
}
