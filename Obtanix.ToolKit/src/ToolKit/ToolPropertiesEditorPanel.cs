/*
 * Provides a WinForms panel that edits a tool's name, version, description, help file name and two
 * home-page flags. It keeps no values of its own: the public properties read and write the
 * controls directly. Each user edit is forwarded as a ChangeRequest event that carries the
 * control's new value. Setting a property from code fires the control's change event, so the
 * matching request is raised then too. The "..." buttons raise requests with no argument, and
 * LocalizationEnabled switches the name, version and description between direct editing and
 * read-only fields with a button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Obtanix.ToolKit
{
    public class ToolPropertiesEditorPanel : UserControl
    {
        #region Events

        #region ToolNameChanged Event

        /// <summary>
        /// Raised with the whole tool name text on every TextChanged, so subscribers see each
        /// intermediate value while the user types.
        /// </summary>
        public event Action<string> ToolNameChangeRequest;

        #endregion

        #region VersionChanged Event

        public event Action<string> VersionChangeRequest;

        #endregion

        #region DescriptionChanged Event

        public event Action<string> DescriptionChangeRequest;

        #endregion

        #region LocalizeToolNameRequest Event

        public event Action LocalizeToolNameRequest;

        #endregion

        #region LocalizeVersionRequest Event

        public event Action LocalizeVersionRequest;

        #endregion

        #region LocalizeDescriptionRequest Event

        public event Action LocalizeDescriptionRequest;

        #endregion

        #region HideHomePageChanged Event

        /// <summary>
        /// Raised with the new checked state, whether the user clicked or HideHomePage was
        /// assigned.
        /// </summary>
        public event Action<bool> HideHomePageChangeRequest;

        #endregion

        #region ShowToolPropertiesChanged Event


        public event Action<bool> ShowToolPropertiesChangeRequest;

        #endregion

        #region HelpFileNameChanged Event

        /// <summary>
        /// Carries no value because the help file box is read-only; the owner chooses a name and
        /// writes it back through HelpFileText.
        /// </summary>
        public event Action HelpFileNameChangeRequest;

        #endregion

        #endregion

        #region Constructors

        public ToolPropertiesEditorPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        public string ToolNameText
        {
            get
            {
                return _tooNameTextBox.Text;
            }
            set
            {
                _tooNameTextBox.Text = value;
            }
        }

        public string DescriptionText
        {
            get
            {
                return _descriptionTextBox.Text;
            }
            set
            {
                _descriptionTextBox.Text = value;
            }
        }

        public string VersionText
        {
            get
            {
                return _versionTextBox.Text;
            }
            set
            {
                _versionTextBox.Text = value;
            }
        }

        public bool HideHomePage
        {
            get
            {
                return _hideHomePageCheckBox.Checked;
            }
            set
            {
                _hideHomePageCheckBox.Checked = value;
            }
        }

        public bool ShowToolPropertiesOnHomePage
        {
            get
            {
                return _showToolPropertiesCheckBox.Checked;
            }
            set
            {
                _showToolPropertiesCheckBox.Checked = value;
            }
        }

        public string HelpFileText
        {
            get
            {
                return _helpFileTextBox.Text;
            }
            set
            {
                _helpFileTextBox.Text = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// When enabled, the buttons are shown and the boxes become read-only. The boxes are also
        /// narrowed to the help file box's width so they end before the buttons. With the designer
        /// sizes this is 91 + 107 = 198, which is short of the button at 203. When disabled, the
        /// buttons are hidden and each box stretches to its button's right edge: 203 + 24 − 91 =
        /// 136.
        /// </summary>
        public void LocalizationEnabled(bool enabled)
        {
            _toolNameButton.Visible = enabled;
            // The widths come from the current control bounds, so the result is still correct
            // after anchoring has resized the panel.
            _tooNameTextBox.Width = enabled ? _helpFileTextBox.Width : (_toolNameButton.Right - _tooNameTextBox.Left);
            _tooNameTextBox.ReadOnly = enabled;
            _versionButton.Visible = enabled;
            _versionTextBox.Width = enabled ? _helpFileTextBox.Width : (_versionButton.Right - _versionTextBox.Left);
            _versionTextBox.ReadOnly = enabled;
            _descriptionButton.Visible = enabled;
            _descriptionTextBox.Width = enabled ? _helpFileTextBox.Width : (_descriptionButton.Right - _descriptionTextBox.Left);
            _descriptionTextBox.ReadOnly = enabled;
        }

        #endregion

        #region Event Handlers

        #region Forwarding Events

        private void _tooNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (ToolNameChangeRequest != null)
                ToolNameChangeRequest(_tooNameTextBox.Text);
        }

        private void _versionTextBox_TextChanged(object sender, EventArgs e)
        {
            if (VersionChangeRequest != null)
                VersionChangeRequest(_versionTextBox.Text);
        }

        private void _descriptionTextBox_TextChanged(object sender, EventArgs e)
        {
            if (DescriptionChangeRequest != null)
                DescriptionChangeRequest(_descriptionTextBox.Text);
        }

        private void _hideHomePageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (HideHomePageChangeRequest != null)
                HideHomePageChangeRequest(_hideHomePageCheckBox.Checked);
        }

        /// <summary>
        /// Only raises the request; _helpFileTextBox is left unchanged until the owner sets
        /// HelpFileText.
        /// </summary>
        private void _helpFileNameButton_Click(object sender, EventArgs e)
        {
            if (HelpFileNameChangeRequest != null)
                HelpFileNameChangeRequest();
        }

        private void _showToolPropertiesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ShowToolPropertiesChangeRequest != null)
                ShowToolPropertiesChangeRequest(_showToolPropertiesCheckBox.Checked);
        }

        /// <summary>
        /// This button and the other two localize buttons are visible only after
        /// LocalizationEnabled(true).
        /// </summary>
        private void _toolNameButton_Click(object sender, EventArgs e)
        {
            if (LocalizeToolNameRequest != null)
                LocalizeToolNameRequest();
        }

        private void _versionButton_Click(object sender, EventArgs e)
        {
            if (LocalizeVersionRequest != null)
                LocalizeVersionRequest();
        }

        private void _descriptionButton_Click(object sender, EventArgs e)
        {
            if (LocalizeDescriptionRequest != null)
                LocalizeDescriptionRequest();
        }
        #endregion
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose only calls the
        /// base.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _helpFileNameButton;
        private System.Windows.Forms.TextBox _helpFileTextBox;
        private System.Windows.Forms.Label _helpFileNameLabel;
        private System.Windows.Forms.TextBox _descriptionTextBox;
        private System.Windows.Forms.Label _descriptionLabel;
        private System.Windows.Forms.TextBox _versionTextBox;
        private System.Windows.Forms.Label _versionLabel;
        private System.Windows.Forms.CheckBox _hideHomePageCheckBox;
        private System.Windows.Forms.TextBox _tooNameTextBox;
        private System.Windows.Forms.Label _toolNameLabel;
        private System.Windows.Forms.CheckBox _showToolPropertiesCheckBox;
        private System.Windows.Forms.Button _descriptionButton;
        private System.Windows.Forms.Button _versionButton;
        private System.Windows.Forms.Button _toolNameButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the three "..." buttons at x 203, anchored top-right, beside the name, version
        /// and description boxes. The help file row and both checkboxes are anchored to the bottom.
        /// The description box is anchored on all four sides, so it takes up any change in the
        /// panel's height. The help file box starts read-only, and MinimumSize keeps the panel at
        /// least 200 by 180.
        /// </summary>
        private void InitializeComponent()
        {
            this._helpFileNameButton = new System.Windows.Forms.Button();
            this._helpFileTextBox = new System.Windows.Forms.TextBox();
            this._helpFileNameLabel = new System.Windows.Forms.Label();
            this._descriptionTextBox = new System.Windows.Forms.TextBox();
            this._descriptionLabel = new System.Windows.Forms.Label();
            this._versionTextBox = new System.Windows.Forms.TextBox();
            this._versionLabel = new System.Windows.Forms.Label();
            this._hideHomePageCheckBox = new System.Windows.Forms.CheckBox();
            this._tooNameTextBox = new System.Windows.Forms.TextBox();
            this._toolNameLabel = new System.Windows.Forms.Label();
            this._showToolPropertiesCheckBox = new System.Windows.Forms.CheckBox();
            this._descriptionButton = new System.Windows.Forms.Button();
            this._versionButton = new System.Windows.Forms.Button();
            this._toolNameButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _helpFileNameButton
            // 
            this._helpFileNameButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._helpFileNameButton.Location = new System.Drawing.Point(203, 153);
            this._helpFileNameButton.Name = "_helpFileNameButton";
            this._helpFileNameButton.Size = new System.Drawing.Size(24, 20);
            this._helpFileNameButton.TabIndex = 21;
            this._helpFileNameButton.Text = "...";
            this._helpFileNameButton.UseVisualStyleBackColor = true;
            this._helpFileNameButton.Click += new System.EventHandler(this._helpFileNameButton_Click);
            // 
            // _helpFileTextBox
            // 
            this._helpFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._helpFileTextBox.BackColor = System.Drawing.SystemColors.Control;
            this._helpFileTextBox.Location = new System.Drawing.Point(91, 153);
            this._helpFileTextBox.Name = "_helpFileTextBox";
            this._helpFileTextBox.ReadOnly = true;
            this._helpFileTextBox.Size = new System.Drawing.Size(107, 20);
            this._helpFileTextBox.TabIndex = 20;
            this._helpFileTextBox.WordWrap = false;
            // 
            // _helpFileNameLabel
            // 
            this._helpFileNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._helpFileNameLabel.AutoSize = true;
            this._helpFileNameLabel.Location = new System.Drawing.Point(4, 156);
            this._helpFileNameLabel.Name = "_helpFileNameLabel";
            this._helpFileNameLabel.Size = new System.Drawing.Size(82, 13);
            this._helpFileNameLabel.TabIndex = 19;
            this._helpFileNameLabel.Text = "Help File Name:";
            // 
            // _descriptionTextBox
            // 
            this._descriptionTextBox.AcceptsReturn = true;
            this._descriptionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._descriptionTextBox.Location = new System.Drawing.Point(91, 60);
            this._descriptionTextBox.Multiline = true;
            this._descriptionTextBox.Name = "_descriptionTextBox";
            this._descriptionTextBox.Size = new System.Drawing.Size(136, 88);
            this._descriptionTextBox.TabIndex = 18;
            this._descriptionTextBox.TextChanged += new System.EventHandler(this._descriptionTextBox_TextChanged);
            // 
            // _descriptionLabel
            // 
            this._descriptionLabel.AutoSize = true;
            this._descriptionLabel.Location = new System.Drawing.Point(23, 63);
            this._descriptionLabel.Name = "_descriptionLabel";
            this._descriptionLabel.Size = new System.Drawing.Size(63, 13);
            this._descriptionLabel.TabIndex = 17;
            this._descriptionLabel.Text = "Description:";
            // 
            // _versionTextBox
            // 
            this._versionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._versionTextBox.Location = new System.Drawing.Point(91, 34);
            this._versionTextBox.Name = "_versionTextBox";
            this._versionTextBox.Size = new System.Drawing.Size(137, 20);
            this._versionTextBox.TabIndex = 16;
            this._versionTextBox.TextChanged += new System.EventHandler(this._versionTextBox_TextChanged);
            // 
            // _versionLabel
            // 
            this._versionLabel.AutoSize = true;
            this._versionLabel.Location = new System.Drawing.Point(41, 37);
            this._versionLabel.Name = "_versionLabel";
            this._versionLabel.Size = new System.Drawing.Size(45, 13);
            this._versionLabel.TabIndex = 15;
            this._versionLabel.Text = "Version:";
            // 
            // _hideHomePageCheckBox
            // 
            this._hideHomePageCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._hideHomePageCheckBox.AutoSize = true;
            this._hideHomePageCheckBox.Location = new System.Drawing.Point(7, 182);
            this._hideHomePageCheckBox.Name = "_hideHomePageCheckBox";
            this._hideHomePageCheckBox.Size = new System.Drawing.Size(107, 17);
            this._hideHomePageCheckBox.TabIndex = 14;
            this._hideHomePageCheckBox.Text = "Hide Home Page";
            this._hideHomePageCheckBox.UseVisualStyleBackColor = true;
            this._hideHomePageCheckBox.CheckedChanged += new System.EventHandler(this._hideHomePageCheckBox_CheckedChanged);
            // 
            // _tooNameTextBox
            // 
            this._tooNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._tooNameTextBox.Location = new System.Drawing.Point(91, 8);
            this._tooNameTextBox.Name = "_tooNameTextBox";
            this._tooNameTextBox.Size = new System.Drawing.Size(137, 20);
            this._tooNameTextBox.TabIndex = 13;
            this._tooNameTextBox.TextChanged += new System.EventHandler(this._tooNameTextBox_TextChanged);
            // 
            // _toolNameLabel
            // 
            this._toolNameLabel.AutoSize = true;
            this._toolNameLabel.Location = new System.Drawing.Point(24, 11);
            this._toolNameLabel.Name = "_toolNameLabel";
            this._toolNameLabel.Size = new System.Drawing.Size(62, 13);
            this._toolNameLabel.TabIndex = 12;
            this._toolNameLabel.Text = "Tool Name:";
            // 
            // _showToolPropertiesCheckBox
            // 
            this._showToolPropertiesCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._showToolPropertiesCheckBox.AutoSize = true;
            this._showToolPropertiesCheckBox.Location = new System.Drawing.Point(7, 203);
            this._showToolPropertiesCheckBox.Name = "_showToolPropertiesCheckBox";
            this._showToolPropertiesCheckBox.Size = new System.Drawing.Size(201, 17);
            this._showToolPropertiesCheckBox.TabIndex = 22;
            this._showToolPropertiesCheckBox.Text = "Show Tool Properties on Home Page";
            this._showToolPropertiesCheckBox.UseVisualStyleBackColor = true;
            this._showToolPropertiesCheckBox.CheckedChanged += new System.EventHandler(this._showToolPropertiesCheckBox_CheckedChanged);
            // 
            // _descriptionButton
            // 
            this._descriptionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._descriptionButton.Location = new System.Drawing.Point(203, 59);
            this._descriptionButton.Name = "_descriptionButton";
            this._descriptionButton.Size = new System.Drawing.Size(24, 20);
            this._descriptionButton.TabIndex = 23;
            this._descriptionButton.Text = "...";
            this._descriptionButton.UseVisualStyleBackColor = true;
            this._descriptionButton.Click += new System.EventHandler(this._descriptionButton_Click);
            // 
            // _versionButton
            // 
            this._versionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._versionButton.Location = new System.Drawing.Point(203, 34);
            this._versionButton.Name = "_versionButton";
            this._versionButton.Size = new System.Drawing.Size(24, 20);
            this._versionButton.TabIndex = 24;
            this._versionButton.Text = "...";
            this._versionButton.UseVisualStyleBackColor = true;
            this._versionButton.Click += new System.EventHandler(this._versionButton_Click);
            // 
            // _toolNameButton
            // 
            this._toolNameButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._toolNameButton.Location = new System.Drawing.Point(203, 7);
            this._toolNameButton.Name = "_toolNameButton";
            this._toolNameButton.Size = new System.Drawing.Size(24, 20);
            this._toolNameButton.TabIndex = 25;
            this._toolNameButton.Text = "...";
            this._toolNameButton.UseVisualStyleBackColor = true;
            this._toolNameButton.Click += new System.EventHandler(this._toolNameButton_Click);
            // 
            // ToolPropertiesEditorPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._toolNameButton);
            this.Controls.Add(this._versionButton);
            this.Controls.Add(this._descriptionButton);
            this.Controls.Add(this._showToolPropertiesCheckBox);
            this.Controls.Add(this._helpFileNameButton);
            this.Controls.Add(this._helpFileTextBox);
            this.Controls.Add(this._helpFileNameLabel);
            this.Controls.Add(this._descriptionTextBox);
            this.Controls.Add(this._descriptionLabel);
            this.Controls.Add(this._versionTextBox);
            this.Controls.Add(this._versionLabel);
            this.Controls.Add(this._hideHomePageCheckBox);
            this.Controls.Add(this._tooNameTextBox);
            this.Controls.Add(this._toolNameLabel);
            this.MinimumSize = new System.Drawing.Size(200, 180);
            this.Name = "ToolPropertiesEditorPanel";
            this.Size = new System.Drawing.Size(237, 223);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
