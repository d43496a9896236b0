/*
 * Tool window with Tool Explorer, Components, Properties and Settings Editors tabs below a
 * current-view label. Its properties hand out the panels the form creates so other code can fill
 * them, and the two Add methods place caller-supplied controls on their tabs. A user close only
 * hides the form, so the same instance can be shown again.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit
{
    public class DesignToolsForm : Form
    {
        private TabControl _tabControl;
        private TabPage _componentsTabPage;
        private TabPage _propertiesTabPage;
        private ListBox _commandsListBox;
        private IContainer _components;
        private TabPage _toolExplorerTabPage;
        private Panel _panel1;
        private OrientableLabel _currentViewOrientableLabel;
        private Label _label1;
        private TabPage _settingsEditorsTabPage;
        private PropertiesPanel _propertiesPanel;
        private System.Windows.Forms.Integration.ElementHost _wpfCompElementHost;
        private TabPage _wpfComponentsTabPage;
        private System.Windows.Forms.Integration.ElementHost _compElementHost;
        private global::Obtanix.ToolKit.Design.WpfComponentPanel _wpfComponentPanel;
        private ComponentsPanel _componentsPanel;

        public DesignToolsForm()
        {
            // The controls must exist before the position is applied. StartPosition is set to
            // Manual inside InitializeComponent, so the location set here is not replaced by the
            // default placement.
            InitializeComponent();
            WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.PropertiesWindowPosition);
            Icon = Resources.ToolboxIcon;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each container's layout is suspended while its children and sizes are set and resumed at
        /// the end, so docking is worked out once. _panel1 is docked Top and added after the
        /// Fill-docked tab control, so it is docked first and the tab control fills the space below
        /// it.
        /// </summary>
        private void InitializeComponent()
        {
            _tabControl = new TabControl();
            _toolExplorerTabPage = new TabPage();
            _componentsTabPage = new TabPage();
            _propertiesTabPage = new TabPage();
            _settingsEditorsTabPage = new TabPage();
            _commandsListBox = new ListBox();
            _panel1 = new Panel();
            _label1 = new Label();
            _wpfComponentsTabPage = new TabPage();
            _wpfCompElementHost = new System.Windows.Forms.Integration.ElementHost();
            _componentsPanel = new ComponentsPanel();
            _compElementHost = new System.Windows.Forms.Integration.ElementHost();
            _wpfComponentPanel = new Obtanix.ToolKit.Design.WpfComponentPanel();
            _propertiesPanel = new PropertiesPanel();
            _currentViewOrientableLabel = new OrientableLabel();
            _tabControl.SuspendLayout();
            _componentsTabPage.SuspendLayout();
            _propertiesTabPage.SuspendLayout();
            _panel1.SuspendLayout();
            _wpfComponentsTabPage.SuspendLayout();
            SuspendLayout();
            // 
            // _tabControl
            // 
            _tabControl.Controls.Add(_toolExplorerTabPage);
            _tabControl.Controls.Add(_componentsTabPage);
            _tabControl.Controls.Add(_propertiesTabPage);
            _tabControl.Controls.Add(_settingsEditorsTabPage);
            _tabControl.Dock = DockStyle.Fill;
            _tabControl.Location = new System.Drawing.Point(0, 48);
            _tabControl.Name = "_tabControl";
            _tabControl.SelectedIndex = 0;
            _tabControl.Size = new System.Drawing.Size(292, 614);
            _tabControl.TabIndex = 0;
            // 
            // _toolExplorerTabPage
            // 
            _toolExplorerTabPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            _toolExplorerTabPage.Location = new System.Drawing.Point(4, 22);
            _toolExplorerTabPage.Name = "_toolExplorerTabPage";
            _toolExplorerTabPage.Padding = new Padding(3);
            _toolExplorerTabPage.Size = new System.Drawing.Size(284, 588);
            _toolExplorerTabPage.TabIndex = 2;
            _toolExplorerTabPage.Text = "Tool Explorer";
            _toolExplorerTabPage.UseVisualStyleBackColor = true;
            // 
            // _componentsTabPage
            // 
            _componentsTabPage.Controls.Add(_componentsPanel);
            _componentsTabPage.Location = new System.Drawing.Point(4, 22);
            _componentsTabPage.Name = "_componentsTabPage";
            _componentsTabPage.Padding = new Padding(3);
            _componentsTabPage.Size = new System.Drawing.Size(284, 588);
            _componentsTabPage.TabIndex = 0;
            _componentsTabPage.Text = "Components";
            _componentsTabPage.UseVisualStyleBackColor = true;
            // 
            // _propertiesTabPage
            // 
            _propertiesTabPage.AutoScroll = true;
            _propertiesTabPage.Controls.Add(_propertiesPanel);
            _propertiesTabPage.Location = new System.Drawing.Point(4, 22);
            _propertiesTabPage.Name = "_propertiesTabPage";
            _propertiesTabPage.Padding = new Padding(3);
            _propertiesTabPage.Size = new System.Drawing.Size(284, 588);
            _propertiesTabPage.TabIndex = 1;
            _propertiesTabPage.Text = "Properties";
            _propertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // _settingsEditorsTabPage
            // 
            _settingsEditorsTabPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            _settingsEditorsTabPage.Location = new System.Drawing.Point(4, 22);
            _settingsEditorsTabPage.Name = "_settingsEditorsTabPage";
            _settingsEditorsTabPage.Padding = new Padding(3);
            _settingsEditorsTabPage.Size = new System.Drawing.Size(284, 588);
            _settingsEditorsTabPage.TabIndex = 3;
            _settingsEditorsTabPage.Text = "Settings Editors";
            _settingsEditorsTabPage.UseVisualStyleBackColor = true;
            // 
            // _commandsListBox
            // 
            _commandsListBox.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
            _commandsListBox.Location = new System.Drawing.Point(0, 432);
            _commandsListBox.Name = "_commandsListBox";
            _commandsListBox.Size = new System.Drawing.Size(264, 43);
            _commandsListBox.TabIndex = 10;
            // 
            // _panel1
            // 
            _panel1.Controls.Add(_currentViewOrientableLabel);
            _panel1.Controls.Add(_label1);
            _panel1.Dock = DockStyle.Top;
            _panel1.Location = new System.Drawing.Point(0, 0);
            _panel1.Name = "_panel1";
            _panel1.Size = new System.Drawing.Size(292, 48);
            _panel1.TabIndex = 1;
            // 
            // _label1
            // 
            _label1.Location = new System.Drawing.Point(4, 13);
            _label1.Name = "_label1";
            _label1.Size = new System.Drawing.Size(82, 23);
            _label1.TabIndex = 0;
            _label1.Text = "Current View:";
            _label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _wpfComponentsTabPage
            // 
            _wpfComponentsTabPage.Controls.Add(_compElementHost);
            _wpfComponentsTabPage.Controls.Add(_wpfCompElementHost);
            _wpfComponentsTabPage.Location = new System.Drawing.Point(4, 22);
            _wpfComponentsTabPage.Name = "_wpfComponentsTabPage";
            _wpfComponentsTabPage.Size = new System.Drawing.Size(284, 588);
            _wpfComponentsTabPage.TabIndex = 4;
            _wpfComponentsTabPage.Text = "WPF Comp";
            _wpfComponentsTabPage.UseVisualStyleBackColor = true;
            // 
            // _wpfCompElementHost
            // 
            _wpfCompElementHost.BackColor = System.Drawing.SystemColors.Window;
            _wpfCompElementHost.Dock = DockStyle.Fill;
            _wpfCompElementHost.Location = new System.Drawing.Point(0, 0);
            _wpfCompElementHost.Name = "_wpfCompElementHost";
            _wpfCompElementHost.Size = new System.Drawing.Size(284, 588);
            _wpfCompElementHost.TabIndex = 0;
            _wpfCompElementHost.Text = "elementHost1";
            _wpfCompElementHost.Child = null;
            
            // 
            // _componentsPanel
            // 
            _componentsPanel.BackColor = System.Drawing.SystemColors.Window;
            _componentsPanel.Dock = DockStyle.Fill;
            _componentsPanel.Location = new System.Drawing.Point(3, 3);
            _componentsPanel.Name = "_componentsPanel";
            _componentsPanel.Padding = new Padding(0, 3, 0, 0);
            _componentsPanel.Size = new System.Drawing.Size(278, 582);
            _componentsPanel.TabIndex = 0;
            // 
            // _compElementHost
            // 
            _compElementHost.Dock = DockStyle.Fill;
            _compElementHost.Location = new System.Drawing.Point(0, 0);
            _compElementHost.Name = "_compElementHost";
            _compElementHost.Size = new System.Drawing.Size(284, 588);
            _compElementHost.TabIndex = 1;
            _compElementHost.Text = "elementHost1";
            _compElementHost.Child = _wpfComponentPanel;
            // 
            // _propertiesPanel
            // 
            _propertiesPanel.Dock = DockStyle.Fill;
            _propertiesPanel.Location = new System.Drawing.Point(3, 3);
            _propertiesPanel.MinimumSize = new System.Drawing.Size(250, 450);
            _propertiesPanel.Name = "_propertiesPanel";
            _propertiesPanel.Size = new System.Drawing.Size(278, 582);
            _propertiesPanel.TabIndex = 0;
            // 
            // _currentViewOrientableLabel
            // 
            _currentViewOrientableLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            _currentViewOrientableLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            _currentViewOrientableLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            _currentViewOrientableLabel.Location = new System.Drawing.Point(92, 13);
            _currentViewOrientableLabel.Name = "_currentViewOrientableLabel";
            _currentViewOrientableLabel.Size = new System.Drawing.Size(188, 23);
            _currentViewOrientableLabel.TabIndex = 2;
            _currentViewOrientableLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            _currentViewOrientableLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
            _currentViewOrientableLabel.TextTrimming = System.Drawing.StringTrimming.EllipsisCharacter;
            _currentViewOrientableLabel.UseMnemonic = false;
            // 
            // DesignToolsForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(292, 662);
            Controls.Add(_tabControl);
            Controls.Add(_panel1);
            MinimumSize = new System.Drawing.Size(275, 700);
            Name = "DesignToolsForm";
            StartPosition = FormStartPosition.Manual;
            Text = "Design Tools";
            FormClosing += DesignToolsForm_FormClosing;
            _tabControl.ResumeLayout(false);
            _componentsTabPage.ResumeLayout(false);
            _propertiesTabPage.ResumeLayout(false);
            _panel1.ResumeLayout(false);
            _wpfComponentsTabPage.ResumeLayout(false);
            ResumeLayout(false);
        }

        #region Public Methods

        /// <summary>
        /// Forwards to the panel built in InitializeComponent, so every read returns the same
        /// instance for the form's life.
        /// </summary>
        public ToolPropertiesEditorPanel ToolPropertiesEditorPanel
        {
            get { return _propertiesPanel.ToolPropertiesEditorPanel; }
        }

        public PropertyGrid ComponentPropertyGrid
        {
            get { return _propertiesPanel.ComponentPropertyGrid; }
        }

        public ImageLinkLabel SelectNextComponentLinkLabel
        {
            get { return _propertiesPanel.SelectNextComponentLinkLabel; }
        }

        public ComponentsPanel ComponentsPanel
        {
            get { return _componentsPanel;  }
        }

        public Design.WpfComponentPanel WpfComponentsPanel
        {
            get { return _wpfComponentPanel; }
        }

        /// <summary>
        /// Sets the text of a label in this form to indicate if the current editor view is bitmap
        /// based or settings explorer view based, and what its resolution is.
        /// </summary>
        /// <param name="text"></param>
        public void SetCurrentViewText(string text)
        {
            _currentViewOrientableLabel.Text = text;
        }

        /// <summary>
        /// Adds the specified panel to the form.  The panel will be added as a floating panel with
        /// no docking allowed.
        /// </summary>
        /// <param name="settingsExplorerPanel"></param>
        public void AddSettingsExplorerPanel(Control settingsExplorerPanel)
        {
            // The control is added as it is, with its own Dock and Location unchanged; several
            // calls place several controls on the same tab.
            _settingsEditorsTabPage.Controls.Add(settingsExplorerPanel);
        }

        /// <summary>
        /// Adds the specified panel to the form.  The panel is not expected to be resizable as it
        /// will be placed on the "Tool Explorer" tab of the Design Tools window.
        /// </summary>
        /// <param name="toolExplorerPanel"></param>
        public void AddToolExplorerPanel(Control toolExplorerPanel)
        {
            // Works like AddSettingsExplorerPanel, but targets the Tool Explorer tab.
            _toolExplorerTabPage.Controls.Add(toolExplorerPanel);
        }
        #endregion

        /// <summary>
        /// Because a close by the user is cancelled, the form is only hidden, and the caller must dispose it
        /// explicitly when it is no longer needed.
        /// </summary>
        private void DesignToolsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes for any other reason, such as application exit or Windows shutdown, go ahead
            // normally.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            // prevent this window from actually closing so that we can re-open it later without
            // creating a new instance.
            e.Cancel = true;
             Hide();
        }
    }
}
