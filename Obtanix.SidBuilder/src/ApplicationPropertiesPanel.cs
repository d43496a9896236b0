/*
 * A Windows Forms panel that displays and edits application-level properties of a SidSpecDocument,
 * plus the identifier of its ISidDocument. Initialize copies values from the two documents into
 * the controls while _initializing is set. The control event handlers then write each user change
 * back into the spec document, and several of them call NotifyDataChanged to flag it as modified.
 * Initialize must run before the user interacts with the panel, because the handlers use
 * _sidSpecDocument directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.Sid;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.SidWriter;



namespace Obtanix.SidBuilder
{
	class ApplicationPropertiesPanel : UserControl
	{
		#region Private Member Data

		/// <summary>
		/// Supplies the identifier shown in the panel and decides whether the Servlink handle
		/// format group is enabled. It is also passed on to FunctionDialog.
		/// </summary>
		ISidDocument _sidDocument;
		/// <summary>
		/// The spec document that every handler in this panel writes into.
		/// </summary>
		SidSpecDocument _sidSpecDocument;
		private Container _components = null;
		private Label _headerLabel;
		private RadioButton _nonVolatileGroupRadioButton;
		private RadioButton _servlinkSaveValuesRadioButton;
		private Label _sidIdentifierLabel;
		private Label _sidIdentifierIdLabel;
		private TextBox _applicationDescriptionTextBox;
		private RadioButton _nonVolatileProtocolNoneRadioButton;
		private CheckBox _specificEditorCheckBox;
		private CheckBox _groupCombinationsCheckBox;
		private GroupBox _nonVolatileProtocolGroupBox;
		private GroupBox _settingsGroupBox;
		private RadioButton _legacyNonVolatile1RadioButton;
		private RadioButton _legacyNonVolatile2RadioButton;
		private Label _applicationDescriptionIdLabel;
		private Button _postLoadFunctionButton;
		private TextBox _postLoadFunctionTextBox;
		private Label _postLoadFunctionLabel;
		private GroupBox _servlinkHandleFormatGroupBox;
		private RadioButton _servlinkHandleFormat2RadioButton;
		private RadioButton _servlinkHandleFormat1RadioButton;
		private Button _preLoadFunctionButton;
		private TextBox _preLoadFunctionTextBox;
		private Label _preLoadFunctionLabel;
		private RadioButton _legacyNonVolatile3RadioButton;
		private CheckBox _defaultConversionCheckBox;
		private CheckBox _partialSettingsCheckBox;
		/// <summary>
		/// True only inside Initialize. It keeps handlers fired by programmatic control changes
		/// from setting HasChanged, and it stops the protocol handler from running.
		/// </summary>
		bool _initializing;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public ApplicationPropertiesPanel()
		{
			InitializeComponent();
		}


		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer component container only on an explicit dispose of a control
			// that is not already disposed. The base class then handles the child controls.
			if( !this.IsDisposed && disposing )
			{
				if( _components != null ) _components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._headerLabel = new System.Windows.Forms.Label();
			this._nonVolatileGroupRadioButton = new System.Windows.Forms.RadioButton();
			this._servlinkSaveValuesRadioButton = new System.Windows.Forms.RadioButton();
			this._sidIdentifierLabel = new System.Windows.Forms.Label();
			this._sidIdentifierIdLabel = new System.Windows.Forms.Label();
			this._applicationDescriptionTextBox = new System.Windows.Forms.TextBox();
			this._applicationDescriptionIdLabel = new System.Windows.Forms.Label();
			this._nonVolatileProtocolNoneRadioButton = new System.Windows.Forms.RadioButton();
			this._specificEditorCheckBox = new System.Windows.Forms.CheckBox();
			this._groupCombinationsCheckBox = new System.Windows.Forms.CheckBox();
			this._nonVolatileProtocolGroupBox = new System.Windows.Forms.GroupBox();
			this._legacyNonVolatile3RadioButton = new System.Windows.Forms.RadioButton();
			this._legacyNonVolatile2RadioButton = new System.Windows.Forms.RadioButton();
			this._legacyNonVolatile1RadioButton = new System.Windows.Forms.RadioButton();
			this._settingsGroupBox = new System.Windows.Forms.GroupBox();
			this._partialSettingsCheckBox = new System.Windows.Forms.CheckBox();
			this._defaultConversionCheckBox = new System.Windows.Forms.CheckBox();
			this._preLoadFunctionButton = new System.Windows.Forms.Button();
			this._preLoadFunctionTextBox = new System.Windows.Forms.TextBox();
			this._preLoadFunctionLabel = new System.Windows.Forms.Label();
			this._postLoadFunctionButton = new System.Windows.Forms.Button();
			this._postLoadFunctionTextBox = new System.Windows.Forms.TextBox();
			this._postLoadFunctionLabel = new System.Windows.Forms.Label();
			this._servlinkHandleFormatGroupBox = new System.Windows.Forms.GroupBox();
			this._servlinkHandleFormat2RadioButton = new System.Windows.Forms.RadioButton();
			this._servlinkHandleFormat1RadioButton = new System.Windows.Forms.RadioButton();
			this._nonVolatileProtocolGroupBox.SuspendLayout();
			this._settingsGroupBox.SuspendLayout();
			this._servlinkHandleFormatGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _headerLabel
			// 
			this._headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
			this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
			this._headerLabel.Location = new System.Drawing.Point(0, 0);
			this._headerLabel.Name = "_headerLabel";
			this._headerLabel.Size = new System.Drawing.Size(428, 25);
			this._headerLabel.TabIndex = 29;
			this._headerLabel.Text = "Application Properties";
			// 
			// _nonVolatileGroupRadioButton
			// 
			this._nonVolatileGroupRadioButton.Location = new System.Drawing.Point(26, 38);
			this._nonVolatileGroupRadioButton.Name = "_nonVolatileGroupRadioButton";
			this._nonVolatileGroupRadioButton.Size = new System.Drawing.Size(186, 18);
			this._nonVolatileGroupRadioButton.TabIndex = 4;
			this._nonVolatileGroupRadioButton.Text = "Non Volatile Group";
			this._nonVolatileGroupRadioButton.Click += new System.EventHandler(this._nonVolatileGroupRadioButton_CheckedChanged);
			// 
			// _servlinkSaveValuesRadioButton
			// 
			this._servlinkSaveValuesRadioButton.Location = new System.Drawing.Point(26, 16);
			this._servlinkSaveValuesRadioButton.Name = "_servlinkSaveValuesRadioButton";
			this._servlinkSaveValuesRadioButton.Size = new System.Drawing.Size(228, 18);
			this._servlinkSaveValuesRadioButton.TabIndex = 3;
			this._servlinkSaveValuesRadioButton.Text = "Servlink Save Values";
			this._servlinkSaveValuesRadioButton.Click += new System.EventHandler(this._nonVolatileGroupRadioButton_CheckedChanged);
			// 
			// _sidIdentifierLabel
			// 
			this._sidIdentifierLabel.Location = new System.Drawing.Point(104, 68);
			this._sidIdentifierLabel.Name = "_sidIdentifierLabel";
			this._sidIdentifierLabel.Size = new System.Drawing.Size(296, 20);
			this._sidIdentifierLabel.TabIndex = 33;
			this._sidIdentifierLabel.Text = "?";
			this._sidIdentifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _sidIdentifierIdLabel
			// 
			this._sidIdentifierIdLabel.Location = new System.Drawing.Point(8, 68);
			this._sidIdentifierIdLabel.Name = "_sidIdentifierIdLabel";
			this._sidIdentifierIdLabel.Size = new System.Drawing.Size(84, 20);
			this._sidIdentifierIdLabel.TabIndex = 32;
			this._sidIdentifierIdLabel.Text = "SID Identifier:";
			this._sidIdentifierIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _applicationDescriptionTextBox
			// 
			this._applicationDescriptionTextBox.Location = new System.Drawing.Point(104, 36);
			this._applicationDescriptionTextBox.Name = "_applicationDescriptionTextBox";
			this._applicationDescriptionTextBox.Size = new System.Drawing.Size(300, 20);
			this._applicationDescriptionTextBox.TabIndex = 0;
			this._applicationDescriptionTextBox.TextChanged += new System.EventHandler(this._applicationDescriptionTextBox_TextChanged);
			// 
			// _applicationDescriptionIdLabel
			// 
			this._applicationDescriptionIdLabel.Location = new System.Drawing.Point(8, 36);
			this._applicationDescriptionIdLabel.Name = "_applicationDescriptionIdLabel";
			this._applicationDescriptionIdLabel.Size = new System.Drawing.Size(100, 20);
			this._applicationDescriptionIdLabel.TabIndex = 30;
			this._applicationDescriptionIdLabel.Text = "Description:";
			this._applicationDescriptionIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _nonVolatileProtocolNoneRadioButton
			// 
			this._nonVolatileProtocolNoneRadioButton.Location = new System.Drawing.Point(26, 124);
			this._nonVolatileProtocolNoneRadioButton.Name = "_nonVolatileProtocolNoneRadioButton";
			this._nonVolatileProtocolNoneRadioButton.Size = new System.Drawing.Size(186, 18);
			this._nonVolatileProtocolNoneRadioButton.TabIndex = 7;
			this._nonVolatileProtocolNoneRadioButton.Text = "None";
			this._nonVolatileProtocolNoneRadioButton.CheckedChanged += new System.EventHandler(this._nonVolatileGroupRadioButton_CheckedChanged);
			// 
			// _specificEditorCheckBox
			// 
			this._specificEditorCheckBox.AutoSize = true;
			this._specificEditorCheckBox.Location = new System.Drawing.Point(26, 19);
			this._specificEditorCheckBox.Name = "_specificEditorCheckBox";
			this._specificEditorCheckBox.Size = new System.Drawing.Size(362, 17);
			this._specificEditorCheckBox.TabIndex = 8;
			this._specificEditorCheckBox.Text = "Only allow settings to be edited in a editor created with the specification";
			this._specificEditorCheckBox.UseVisualStyleBackColor = true;
			this._specificEditorCheckBox.CheckedChanged += new System.EventHandler(this._specificEditorCheckBox_CheckedChanged);
			// 
			// _groupCombinationsCheckBox
			// 
			this._groupCombinationsCheckBox.AutoSize = true;
			this._groupCombinationsCheckBox.Location = new System.Drawing.Point(26, 64);
			this._groupCombinationsCheckBox.Name = "_groupCombinationsCheckBox";
			this._groupCombinationsCheckBox.Size = new System.Drawing.Size(228, 17);
			this._groupCombinationsCheckBox.TabIndex = 9;
			this._groupCombinationsCheckBox.Text = "Don\'t allow settings groups to be combined";
			this._groupCombinationsCheckBox.UseVisualStyleBackColor = true;
			this._groupCombinationsCheckBox.CheckedChanged += new System.EventHandler(this._groupCombinationsCheckBox_CheckedChanged);
			// 
			// _nonVolatileProtocolGroupBox
			// 
			this._nonVolatileProtocolGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._nonVolatileProtocolGroupBox.Controls.Add(this._legacyNonVolatile3RadioButton);
			this._nonVolatileProtocolGroupBox.Controls.Add(this._legacyNonVolatile2RadioButton);
			this._nonVolatileProtocolGroupBox.Controls.Add(this._legacyNonVolatile1RadioButton);
			this._nonVolatileProtocolGroupBox.Controls.Add(this._servlinkSaveValuesRadioButton);
			this._nonVolatileProtocolGroupBox.Controls.Add(this._nonVolatileGroupRadioButton);
			this._nonVolatileProtocolGroupBox.Controls.Add(this._nonVolatileProtocolNoneRadioButton);
			this._nonVolatileProtocolGroupBox.Location = new System.Drawing.Point(11, 162);
			this._nonVolatileProtocolGroupBox.Name = "_nonVolatileProtocolGroupBox";
			this._nonVolatileProtocolGroupBox.Size = new System.Drawing.Size(389, 148);
			this._nonVolatileProtocolGroupBox.TabIndex = 41;
			this._nonVolatileProtocolGroupBox.TabStop = false;
			this._nonVolatileProtocolGroupBox.Text = "Non-Volatile Protocol Type";
			// 
			// _legacyNonVolatile3RadioButton
			// 
			this._legacyNonVolatile3RadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._legacyNonVolatile3RadioButton.Location = new System.Drawing.Point(26, 103);
			this._legacyNonVolatile3RadioButton.Name = "_legacyNonVolatile3RadioButton";
			this._legacyNonVolatile3RadioButton.Size = new System.Drawing.Size(346, 17);
			this._legacyNonVolatile3RadioButton.TabIndex = 8;
			this._legacyNonVolatile3RadioButton.Text = "Legacy Non Volatile Group 3 (L-Series)";
			this._legacyNonVolatile3RadioButton.CheckedChanged += new System.EventHandler(this._nonVolatileGroupRadioButton_CheckedChanged);
			// 
			// _legacyNonVolatile2RadioButton
			// 
			this._legacyNonVolatile2RadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._legacyNonVolatile2RadioButton.Location = new System.Drawing.Point(26, 82);
			this._legacyNonVolatile2RadioButton.Name = "_legacyNonVolatile2RadioButton";
			this._legacyNonVolatile2RadioButton.Size = new System.Drawing.Size(346, 17);
			this._legacyNonVolatile2RadioButton.TabIndex = 6;
			this._legacyNonVolatile2RadioButton.Text = "Legacy Non Volatile Group 2 (ProAct ISC, IC900, TecJet, TIS910, GVP)";
			this._legacyNonVolatile2RadioButton.CheckedChanged += new System.EventHandler(this._nonVolatileGroupRadioButton_CheckedChanged);
			// 
			// _legacyNonVolatile1RadioButton
			// 
			this._legacyNonVolatile1RadioButton.Location = new System.Drawing.Point(26, 60);
			this._legacyNonVolatile1RadioButton.Name = "_legacyNonVolatile1RadioButton";
			this._legacyNonVolatile1RadioButton.Size = new System.Drawing.Size(266, 18);
			this._legacyNonVolatile1RadioButton.TabIndex = 5;
			this._legacyNonVolatile1RadioButton.Text = "Legacy Non Volatile Group 1 (VPC, Swift)";
			this._legacyNonVolatile1RadioButton.CheckedChanged += new System.EventHandler(this._nonVolatileGroupRadioButton_CheckedChanged);
			// 
			// _settingsGroupBox
			// 
			this._settingsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._settingsGroupBox.Controls.Add(this._partialSettingsCheckBox);
			this._settingsGroupBox.Controls.Add(this._defaultConversionCheckBox);
			this._settingsGroupBox.Controls.Add(this._preLoadFunctionButton);
			this._settingsGroupBox.Controls.Add(this._preLoadFunctionTextBox);
			this._settingsGroupBox.Controls.Add(this._preLoadFunctionLabel);
			this._settingsGroupBox.Controls.Add(this._postLoadFunctionButton);
			this._settingsGroupBox.Controls.Add(this._postLoadFunctionTextBox);
			this._settingsGroupBox.Controls.Add(this._postLoadFunctionLabel);
			this._settingsGroupBox.Controls.Add(this._specificEditorCheckBox);
			this._settingsGroupBox.Controls.Add(this._groupCombinationsCheckBox);
			this._settingsGroupBox.Location = new System.Drawing.Point(11, 316);
			this._settingsGroupBox.Name = "_settingsGroupBox";
			this._settingsGroupBox.Size = new System.Drawing.Size(389, 174);
			this._settingsGroupBox.TabIndex = 42;
			this._settingsGroupBox.TabStop = false;
			this._settingsGroupBox.Text = "Settings";
			// 
			// _partialSettingsCheckBox
			// 
			this._partialSettingsCheckBox.AutoSize = true;
			this._partialSettingsCheckBox.Location = new System.Drawing.Point(26, 86);
			this._partialSettingsCheckBox.Name = "_partialSettingsCheckBox";
			this._partialSettingsCheckBox.Size = new System.Drawing.Size(178, 17);
			this._partialSettingsCheckBox.TabIndex = 47;
			this._partialSettingsCheckBox.Text = "Allow partial settings file creation";
			this._partialSettingsCheckBox.UseVisualStyleBackColor = true;
			this._partialSettingsCheckBox.CheckedChanged += new System.EventHandler(this._partialSettingsCheckBox_CheckedChanged);
			// 
			// _defaultConversionCheckBox
			// 
			this._defaultConversionCheckBox.AutoSize = true;
			this._defaultConversionCheckBox.Location = new System.Drawing.Point(26, 42);
			this._defaultConversionCheckBox.Name = "_defaultConversionCheckBox";
			this._defaultConversionCheckBox.Size = new System.Drawing.Size(289, 17);
			this._defaultConversionCheckBox.TabIndex = 46;
			this._defaultConversionCheckBox.Text = "Settings can only be converted with a conversion library";
			this._defaultConversionCheckBox.UseVisualStyleBackColor = true;
			this._defaultConversionCheckBox.CheckedChanged += new System.EventHandler(this._defaultConversionCheckBox_CheckedChanged);
			// 
			// _preLoadFunctionButton
			// 
			this._preLoadFunctionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._preLoadFunctionButton.Location = new System.Drawing.Point(348, 111);
			this._preLoadFunctionButton.Name = "_preLoadFunctionButton";
			this._preLoadFunctionButton.Size = new System.Drawing.Size(24, 21);
			this._preLoadFunctionButton.TabIndex = 43;
			this._preLoadFunctionButton.Text = "...";
			this._preLoadFunctionButton.UseVisualStyleBackColor = true;
			this._preLoadFunctionButton.Click += new System.EventHandler(this._preLoadFunctionButton_Click);
			// 
			// _preLoadFunctionTextBox
			// 
			this._preLoadFunctionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._preLoadFunctionTextBox.Location = new System.Drawing.Point(131, 111);
			this._preLoadFunctionTextBox.Name = "_preLoadFunctionTextBox";
			this._preLoadFunctionTextBox.ReadOnly = true;
			this._preLoadFunctionTextBox.Size = new System.Drawing.Size(211, 20);
			this._preLoadFunctionTextBox.TabIndex = 45;
			// 
			// _preLoadFunctionLabel
			// 
			this._preLoadFunctionLabel.AutoSize = true;
			this._preLoadFunctionLabel.Location = new System.Drawing.Point(23, 114);
			this._preLoadFunctionLabel.Name = "_preLoadFunctionLabel";
			this._preLoadFunctionLabel.Size = new System.Drawing.Size(97, 13);
			this._preLoadFunctionLabel.TabIndex = 44;
			this._preLoadFunctionLabel.Text = "Pre Load Function:";
			// 
			// _postLoadFunctionButton
			// 
			this._postLoadFunctionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._postLoadFunctionButton.Location = new System.Drawing.Point(348, 138);
			this._postLoadFunctionButton.Name = "_postLoadFunctionButton";
			this._postLoadFunctionButton.Size = new System.Drawing.Size(24, 21);
			this._postLoadFunctionButton.TabIndex = 10;
			this._postLoadFunctionButton.Text = "...";
			this._postLoadFunctionButton.UseVisualStyleBackColor = true;
			this._postLoadFunctionButton.Click += new System.EventHandler(this._postLoadFunctionButton_Click);
			// 
			// _postLoadFunctionTextBox
			// 
			this._postLoadFunctionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._postLoadFunctionTextBox.Location = new System.Drawing.Point(131, 138);
			this._postLoadFunctionTextBox.Name = "_postLoadFunctionTextBox";
			this._postLoadFunctionTextBox.ReadOnly = true;
			this._postLoadFunctionTextBox.Size = new System.Drawing.Size(211, 20);
			this._postLoadFunctionTextBox.TabIndex = 42;
			// 
			// _postLoadFunctionLabel
			// 
			this._postLoadFunctionLabel.AutoSize = true;
			this._postLoadFunctionLabel.Location = new System.Drawing.Point(23, 141);
			this._postLoadFunctionLabel.Name = "_postLoadFunctionLabel";
			this._postLoadFunctionLabel.Size = new System.Drawing.Size(102, 13);
			this._postLoadFunctionLabel.TabIndex = 41;
			this._postLoadFunctionLabel.Text = "Post Load Function:";
			// 
			// _servlinkHandleFormatGroupBox
			// 
			this._servlinkHandleFormatGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._servlinkHandleFormatGroupBox.Controls.Add(this._servlinkHandleFormat2RadioButton);
			this._servlinkHandleFormatGroupBox.Controls.Add(this._servlinkHandleFormat1RadioButton);
			this._servlinkHandleFormatGroupBox.Enabled = false;
			this._servlinkHandleFormatGroupBox.Location = new System.Drawing.Point(11, 93);
			this._servlinkHandleFormatGroupBox.Name = "_servlinkHandleFormatGroupBox";
			this._servlinkHandleFormatGroupBox.Size = new System.Drawing.Size(389, 63);
			this._servlinkHandleFormatGroupBox.TabIndex = 42;
			this._servlinkHandleFormatGroupBox.TabStop = false;
			this._servlinkHandleFormatGroupBox.Text = "Servlink Handle Format";
			// 
			// _servlinkHandleFormat2RadioButton
			// 
			this._servlinkHandleFormat2RadioButton.Location = new System.Drawing.Point(26, 16);
			this._servlinkHandleFormat2RadioButton.Name = "_servlinkHandleFormat2RadioButton";
			this._servlinkHandleFormat2RadioButton.Size = new System.Drawing.Size(150, 18);
			this._servlinkHandleFormat2RadioButton.TabIndex = 1;
			this._servlinkHandleFormat2RadioButton.Text = "Format 2 (24-bit address)";
			this._servlinkHandleFormat2RadioButton.CheckedChanged += new System.EventHandler(this._servlinkHandleFormatRadioButton_CheckedChanged);
			// 
			// _servlinkHandleFormat1RadioButton
			// 
			this._servlinkHandleFormat1RadioButton.Location = new System.Drawing.Point(26, 38);
			this._servlinkHandleFormat1RadioButton.Name = "_servlinkHandleFormat1RadioButton";
			this._servlinkHandleFormat1RadioButton.Size = new System.Drawing.Size(150, 18);
			this._servlinkHandleFormat1RadioButton.TabIndex = 2;
			this._servlinkHandleFormat1RadioButton.Text = "Format 1 (16-bit address)";
			// 
			// ApplicationPropertiesPanel
			// 
			this.Controls.Add(this._servlinkHandleFormatGroupBox);
			this.Controls.Add(this._settingsGroupBox);
			this.Controls.Add(this._nonVolatileProtocolGroupBox);
			this.Controls.Add(this._sidIdentifierLabel);
			this.Controls.Add(this._sidIdentifierIdLabel);
			this.Controls.Add(this._applicationDescriptionTextBox);
			this.Controls.Add(this._applicationDescriptionIdLabel);
			this.Controls.Add(this._headerLabel);
			this.Name = "ApplicationPropertiesPanel";
			this.Size = new System.Drawing.Size(428, 507);
			this._nonVolatileProtocolGroupBox.ResumeLayout(false);
			this._settingsGroupBox.ResumeLayout(false);
			this._settingsGroupBox.PerformLayout();
			this._servlinkHandleFormatGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		#region Public Methods

		/// <summary>
		/// Initializes the panel with the specified data.
		/// </summary>
		/// <param name="sidDocument">
		/// The SidDocument containing the data to initialize this panel with.
		/// </param>
		/// <param name="sidSpecDocument">
		/// The SidSpecDocument containing the data to initialize this panel with.
		/// </param>
		public void Initialize(ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
		{
			_initializing = true;

			_sidDocument = sidDocument;
			_sidSpecDocument = sidSpecDocument;

			_sidIdentifierLabel.Text = _sidDocument.Identifier.ToString();
			_applicationDescriptionTextBox.Text = _sidSpecDocument.ApplicationDescription;

			// These six comparisons check at most one radio button. If NonVolatileProtocol holds
			// some other value, none of them ends up checked.
			_nonVolatileGroupRadioButton.Checked = (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.NonVolatileGroup);
			_servlinkSaveValuesRadioButton.Checked = (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.ServlinkSaveValues);
			_legacyNonVolatile1RadioButton.Checked = (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatile1);
			_legacyNonVolatile2RadioButton.Checked = (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatile2);
			_legacyNonVolatile3RadioButton.Checked = (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatile3);
			_nonVolatileProtocolNoneRadioButton.Checked = (_sidSpecDocument.NonVolatileProtocol == NonVolatileProtocolType.NoNonVolatile);

			_specificEditorCheckBox.Checked = _sidSpecDocument.StrictSpecificationCompatibility;
			// The checkbox is inverted: checked means settings group combinations are not allowed.
			_groupCombinationsCheckBox.Checked = !_sidSpecDocument.AllowSettingsGroupCombinations;
			// Setting these checkboxes fires their CheckedChanged handlers, which write the same
			// values straight back to the spec document.
			_defaultConversionCheckBox.Checked = _sidSpecDocument.EnforceStrictSettingsConversion;
			_partialSettingsCheckBox.Checked = _sidSpecDocument.PartialSettingsCreationAllowed;

			// A null function is shown as empty text. Otherwise the text box shows the function
			// name's DisplayName.
			_preLoadFunctionTextBox.Text = (_sidSpecDocument.PreSettingsLoadFunction == null) ?
				String.Empty : _sidSpecDocument.PreSettingsLoadFunction.Name.DisplayName;
			_postLoadFunctionTextBox.Text = (_sidSpecDocument.PostSettingsLoadFunction == null) ?
				String.Empty : _sidSpecDocument.PostSettingsLoadFunction.Name.DisplayName;

			// Handle format choices are editable only when the SID document is an
			// ObjectSidDocument. For other documents the stored format is still displayed.
			_servlinkHandleFormatGroupBox.Enabled = (sidDocument is ObjectSidDocument);
			_servlinkHandleFormat1RadioButton.Checked = (_sidSpecDocument.ServlinkHandleFormat == ServlinkHandleBuilder.HandleFormat.Format1);
			_servlinkHandleFormat2RadioButton.Checked = (_sidSpecDocument.ServlinkHandleFormat == ServlinkHandleBuilder.HandleFormat.Format2);

			_initializing = false;
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Called to set the HasChanged flag in the SidSpecDocument, as long as 
		/// we are not in the middle of an initialization.
		/// </summary>
		private void NotifyDataChanged()
		{
			// This only ever sets HasChanged to true. Clearing the flag is left to the document's
			// owner.
			if( !_initializing ) _sidSpecDocument.HasChanged = true;
		}

		#endregion


		#region Control Event Handlers

		private void _applicationDescriptionTextBox_TextChanged(object sender, EventArgs e)
		{
			_sidSpecDocument.ApplicationDescription = _applicationDescriptionTextBox.Text;
			NotifyDataChanged();
		}

		private void _nonVolatileGroupRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Without this early return, each Checked assignment in Initialize would fire this
			// handler midway through. NotifyDataChanged would skip the flag, but
			// NonVolatileProtocol would be rewritten from whichever buttons happened to be checked
			// at that moment.
			if( _initializing ) return;

			// Two of the buttons are wired to Click and the other four to CheckedChanged, so one
			// switch can run this handler more than once. Because it reads every button, each run
			// gives the same result.
			if( _nonVolatileGroupRadioButton.Checked )
			{
				_sidSpecDocument.NonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup;
			}
			else if( _servlinkSaveValuesRadioButton.Checked )
			{
				_sidSpecDocument.NonVolatileProtocol = NonVolatileProtocolType.ServlinkSaveValues;
			}
			else if( _legacyNonVolatile1RadioButton.Checked )
			{
				_sidSpecDocument.NonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatile1;
			}
			else if( _legacyNonVolatile2RadioButton.Checked )
			{
				_sidSpecDocument.NonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatile2;
			}
			else if( _legacyNonVolatile3RadioButton.Checked )
			{
				_sidSpecDocument.NonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatile3;
			}
			else
			{
				// Reached for the None button, and also when no button is checked.
				_sidSpecDocument.NonVolatileProtocol = NonVolatileProtocolType.NoNonVolatile;
			}

			NotifyDataChanged();
		}

		private void _specificEditorCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_sidSpecDocument.StrictSpecificationCompatibility = _specificEditorCheckBox.Checked;
			// Strict specification compatibility forces strict conversion: the conversion box is
			// checked and locked. Setting it checked fires its handler, which sets
			// EnforceStrictSettingsConversion to true. Unchecking strict compatibility unlocks the
			// box but leaves it checked.
			if( _sidSpecDocument.StrictSpecificationCompatibility )
			{
				_defaultConversionCheckBox.Checked = true;
				_defaultConversionCheckBox.Enabled = false;
			}
			else
			{
				_defaultConversionCheckBox.Enabled = true;
			}
		}

		private void _groupCombinationsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// This handler and the two that follow store the value but do not call
			// NotifyDataChanged, so HasChanged is not set by them.
			_sidSpecDocument.AllowSettingsGroupCombinations = !_groupCombinationsCheckBox.Checked;
		}

		private void _defaultConversionCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_sidSpecDocument.EnforceStrictSettingsConversion = _defaultConversionCheckBox.Checked;
		}

		private void _partialSettingsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_sidSpecDocument.PartialSettingsCreationAllowed = _partialSettingsCheckBox.Checked;
		}

		private void _postLoadFunctionButton_Click(object sender, EventArgs e)
		{
			using( FunctionDialog dialog = new FunctionDialog(
				_sidSpecDocument.PostSettingsLoadFunction, _sidDocument, _sidSpecDocument, "Post Load Function", "PostLoadFunction") )
			{
				DialogResult result = dialog.ShowDialog(this);

				// Cancel keeps the current function. OK stores the dialog's function, and any
				// other result clears it to null; for example, a result of No leaves the post-load
				// text box empty.
				if( result == DialogResult.Cancel ) return;

				_sidSpecDocument.PostSettingsLoadFunction = (result == DialogResult.OK) ? dialog.Function : null;

				_postLoadFunctionTextBox.Text = (_sidSpecDocument.PostSettingsLoadFunction == null) ?
					String.Empty : _sidSpecDocument.PostSettingsLoadFunction.Name.DisplayName;

				NotifyDataChanged();
			}
		}

		private void _preLoadFunctionButton_Click(object sender, EventArgs e)
		{
			using( FunctionDialog dialog = new FunctionDialog(
				_sidSpecDocument.PreSettingsLoadFunction, _sidDocument, _sidSpecDocument, "Pre Load Function", "PreLoadFunction") )
			{
				DialogResult result = dialog.ShowDialog(this);

				// Same result rules as the post-load dialog: Cancel keeps the function, OK
				// replaces it, and any other result clears it.
				if( result == DialogResult.Cancel ) return;

				_sidSpecDocument.PreSettingsLoadFunction = (result == DialogResult.OK) ? dialog.Function : null;

				_preLoadFunctionTextBox.Text = (_sidSpecDocument.PreSettingsLoadFunction == null) ?
					String.Empty : _sidSpecDocument.PreSettingsLoadFunction.Name.DisplayName;

				NotifyDataChanged();
			}
		}

		/// <summary>
		/// Only the Format 2 button is wired to this handler. In the same group box, switching
		/// between the two buttons toggles Format 2's Checked state both ways, so the handler still
		/// runs. If neither is checked, the format becomes Unspecified.
		/// </summary>
		private void _servlinkHandleFormatRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if( _servlinkHandleFormat1RadioButton.Checked )
			{
				_sidSpecDocument.ServlinkHandleFormat = ServlinkHandleBuilder.HandleFormat.Format1;
			}
			else if( _servlinkHandleFormat2RadioButton.Checked )
			{
				_sidSpecDocument.ServlinkHandleFormat = ServlinkHandleBuilder.HandleFormat.Format2;
			}
			else
			{
				_sidSpecDocument.ServlinkHandleFormat = ServlinkHandleBuilder.HandleFormat.Unspecified;
			}

			NotifyDataChanged();
		}

		#endregion
	}
}
