#pragma warning disable 1591

namespace Obtanix.ToolKit.Settings
{
    partial class DesignedEditorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private Obtanix.ToolKit.Search.SearchView _searchView;
        private System.Windows.Forms.StatusStrip _statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel _statusStripStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel _statusStripRangeStatusLabel;
        private MenuStripEx _mainMenuStrip;
        private ToolStripEx _mainToolStrip;
        private System.Windows.Forms.ToolStripMenuItem _fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator _fileToolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem _exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator _fileToolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem _editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _designToolsWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _helpContentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton _saveToolStripButton;
        private System.Windows.Forms.ToolStripButton _cutToolStripButton;
        private System.Windows.Forms.ToolStripButton _copyToolStripButton;
        private System.Windows.Forms.ToolStripButton _pasteToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem _propertiesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _searchToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog _saveFileDialog;
        private System.Windows.Forms.OpenFileDialog _openFileDialog;

        private PageToolStrip _pageToolStrip;
        private System.Windows.Forms.ToolStripContainer _toolStripContainer1;
        private PageMenuStrip _pageMenuStrip;
        private System.Windows.Forms.SplitContainer _splitSeparator1;
        private WorkspacePanel _workspacePanel;
        private System.Windows.Forms.Panel _footerPanel;
        private Tool.Separator _separator1;
        private System.Windows.Forms.TextBox _notesTextBox;
        private System.Windows.Forms.Label _label1;
        private ComponentOrderingMenuStrip _componentOrderingMenuStrip;
        private PageHistoryToolStrip _pageHistoryToolStrip;
        private System.Windows.Forms.ToolStripMenuItem _createPartialToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _loadMessageToolStripMenuItem;
        private System.Windows.Forms.SplitContainer _splitContainer2;
        private Tool.Separator _separator2;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    SavePageViewState();

                    if (components != null)
                    {
                        components.Dispose();
                    }
                    if (_searchView != null)
                    {
                        _searchView.Close();
                        _searchView = null;
                    }

                    _settingsView.SpecificationChanged -= SettingsViewSpecificationChanged;
                    Localize.LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
                    StopListeningToSharingUpdated();
                    
                    _pageView.Dispose();
                    _pageView = null;
                    
                    _pageMenuStripUI.ViewPageRequested -= GoToPage;
                    _pageToolStripUI.ViewPageRequested -= GoToPage;
                    _pageHistoryToolStripUI.ViewPageRequested -= GoToPage;
                    _pageToolStripUI.Dispose();
                    _pageMenuStripUI.Dispose();
                    _pageHistoryToolStripUI.Dispose();
                    _pageToolStripUI = null;
                    _pageMenuStripUI = null;
                    _pageHistoryToolStripUI = null;

                    if (_hostControl != null)
                    {
                        _hostControl.HostSurface.RemoveService(typeof(IPagesService));
                        _hostControl.Dispose();
                        _hostControl = null;
                    }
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
            _statusStrip = new System.Windows.Forms.StatusStrip();
            _statusStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            _statusStripRangeStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            _mainMenuStrip = new MenuStripEx();
            _fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _createPartialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _fileToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            _propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _fileToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            _exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _loadMessageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _designToolsWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _helpContentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _mainToolStrip = new ToolStripEx();
            _saveToolStripButton = new System.Windows.Forms.ToolStripButton();
            _cutToolStripButton = new System.Windows.Forms.ToolStripButton();
            _copyToolStripButton = new System.Windows.Forms.ToolStripButton();
            _pasteToolStripButton = new System.Windows.Forms.ToolStripButton();
            _saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            _openFileDialog = new System.Windows.Forms.OpenFileDialog();
            _pageToolStrip = new PageToolStrip();
            _toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            _splitContainer2 = new System.Windows.Forms.SplitContainer();
            _separator2 = new Obtanix.ToolKit.Tool.Separator();
            _splitSeparator1 = new System.Windows.Forms.SplitContainer();
            _workspacePanel = new WorkspacePanel();
            _footerPanel = new System.Windows.Forms.Panel();
            _label1 = new System.Windows.Forms.Label();
            _separator1 = new Tool.Separator();
            _notesTextBox = new System.Windows.Forms.TextBox();
            _componentOrderingMenuStrip = new ComponentOrderingMenuStrip();
            _pageMenuStrip = new PageMenuStrip();
            _pageHistoryToolStrip = new PageHistoryToolStrip();
            _statusStrip.SuspendLayout();
            _mainMenuStrip.SuspendLayout();
            _mainToolStrip.SuspendLayout();
            _toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            _toolStripContainer1.ContentPanel.SuspendLayout();
            _toolStripContainer1.TopToolStripPanel.SuspendLayout();
            _toolStripContainer1.SuspendLayout();

            _splitContainer2.Panel2.SuspendLayout();
            _splitContainer2.SuspendLayout();
            _splitSeparator1.Panel1.SuspendLayout();
            _splitSeparator1.Panel2.SuspendLayout();
            _splitSeparator1.SuspendLayout();
            _footerPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _statusStrip
            // 
            _statusStrip.Dock = System.Windows.Forms.DockStyle.None;
            _statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _statusStripStatusLabel,
            _statusStripRangeStatusLabel});
            _statusStrip.Location = new System.Drawing.Point(0, 0);
            _statusStrip.Name = "_statusStrip";
            _statusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            _statusStrip.Size = new System.Drawing.Size(712, 22);
            _statusStrip.TabIndex = 2;
            // 
            // _statusStripStatusLabel
            // 
            _statusStripStatusLabel.AutoSize = false;
            _statusStripStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            _statusStripStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            _statusStripStatusLabel.Name = "_statusStripStatusLabel";
            _statusStripStatusLabel.Size = new System.Drawing.Size(200, 17);
            _statusStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            _statusStripStatusLabel.TextChanged += new System.EventHandler(_statusStripStatusLabel_TextChanged);
            // 
            // _statusStripRangeStatusLabel
            // 
            _statusStripRangeStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            _statusStripRangeStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            _statusStripRangeStatusLabel.Name = "_statusStripRangeStatusLabel";
            _statusStripRangeStatusLabel.Size = new System.Drawing.Size(497, 17);
            _statusStripRangeStatusLabel.Spring = true;
            _statusStripRangeStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _mainMenuStrip
            // 
            _mainMenuStrip.ClickThrough = true;
            _mainMenuStrip.Dock = System.Windows.Forms.DockStyle.None;
            _mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _fileToolStripMenuItem,
            _editToolStripMenuItem,
            _viewToolStripMenuItem,
            _toolsToolStripMenuItem,
            _helpToolStripMenuItem});
            _mainMenuStrip.Location = new System.Drawing.Point(0, 0);
            _mainMenuStrip.Name = "_mainMenuStrip";
            _mainMenuStrip.Size = new System.Drawing.Size(712, 24);
            _mainMenuStrip.TabIndex = 7;
            _mainMenuStrip.Text = "menuStrip1";
            _mainMenuStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(MenuStrip1_ItemClicked);
            // 
            // _fileToolStripMenuItem
            // 
            _fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _saveToolStripMenuItem,
            _saveAsToolStripMenuItem,
            _createPartialToolStripMenuItem,
            _fileToolStripSeparator1,
            _propertiesToolStripMenuItem,
            _exportToolStripMenuItem,
            _fileToolStripSeparator2,
            _exitToolStripMenuItem});
            _fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            _fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            _fileToolStripMenuItem.Text = "&File";
            // 
            // _saveToolStripMenuItem
            // 
            _saveToolStripMenuItem.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Save;
            _saveToolStripMenuItem.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            _saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            _saveToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            _saveToolStripMenuItem.Text = "&Save...";
            _saveToolStripMenuItem.Click += new System.EventHandler(_saveButton_Click);
            // 
            // _saveAsToolStripMenuItem
            // 
            _saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            _saveAsToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            _saveAsToolStripMenuItem.Text = "Save &As...";
            _saveAsToolStripMenuItem.Click += new System.EventHandler(_saveAsButton_Click);
            // 
            // _createPartialToolStripMenuItem
            // 
            _createPartialToolStripMenuItem.Name = "createPartialToolStripMenuItem";
            _createPartialToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            _createPartialToolStripMenuItem.Text = "&Create Partial...";
            _createPartialToolStripMenuItem.Visible = false;
            _createPartialToolStripMenuItem.Click += new System.EventHandler(CreatePartialToolStripMenuItem_Click);
            // 
            // _fileToolStripSeparator1
            // 
            _fileToolStripSeparator1.Name = "fileToolStripSeparator1";
            _fileToolStripSeparator1.Size = new System.Drawing.Size(160, 6);
            // 
            // _propertiesToolStripMenuItem
            // 
            _propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            _propertiesToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            _propertiesToolStripMenuItem.Text = "&Properties...";
            _propertiesToolStripMenuItem.Click += new System.EventHandler(PropertiesToolStripMenuItem_Click);
            // 
            // _exportToolStripMenuItem
            // 
            _exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            _exportToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            _exportToolStripMenuItem.Text = "&Export";
            _exportToolStripMenuItem.Click += new System.EventHandler(ExportButton_Click);
            // 
            // _fileToolStripSeparator2
            // 
            _fileToolStripSeparator2.Name = "fileToolStripSeparator2";
            _fileToolStripSeparator2.Size = new System.Drawing.Size(160, 6);
            // 
            // _exitToolStripMenuItem
            // 
            _exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            _exitToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            _exitToolStripMenuItem.Text = "E&xit";
            _exitToolStripMenuItem.Click += new System.EventHandler(_exitButton_Click);
            // 
            // _editToolStripMenuItem
            // 
            _editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _cutToolStripMenuItem,
            _copyToolStripMenuItem,
            _pasteToolStripMenuItem,
            _deleteToolStripMenuItem,
            _loadMessageToolStripMenuItem});
            _editToolStripMenuItem.Name = "editToolStripMenuItem";
            _editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            _editToolStripMenuItem.Text = "&Edit";
            // 
            // _cutToolStripMenuItem
            // 
            _cutToolStripMenuItem.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Cut;
            _cutToolStripMenuItem.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            _cutToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            _cutToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            _cutToolStripMenuItem.Text = "Cu&t";
            _cutToolStripMenuItem.Click += new System.EventHandler(_cutButton_Click);
            // 
            // _copyToolStripMenuItem
            // 
            _copyToolStripMenuItem.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Copy;
            _copyToolStripMenuItem.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            _copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            _copyToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            _copyToolStripMenuItem.Text = "&Copy";
            _copyToolStripMenuItem.Click += new System.EventHandler(_copyButton_Click);
            // 
            // _pasteToolStripMenuItem
            // 
            _pasteToolStripMenuItem.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Paste;
            _pasteToolStripMenuItem.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            _pasteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            _pasteToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            _pasteToolStripMenuItem.Text = "&Paste";
            _pasteToolStripMenuItem.Click += new System.EventHandler(_pasteButton_Click);
            // 
            // _deleteToolStripMenuItem
            // 
            _deleteToolStripMenuItem.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Delete;
            _deleteToolStripMenuItem.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            _deleteToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            _deleteToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            _deleteToolStripMenuItem.Text = "&Delete";
            _deleteToolStripMenuItem.Click += new System.EventHandler(_deleteButton_Click);
            // 
            // _loadMessageToolStripMenuItem
            // 
            _loadMessageToolStripMenuItem.Name = "loadMessageToolStripMenuItem";
            _loadMessageToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            _loadMessageToolStripMenuItem.Text = "Load Message...";
            _loadMessageToolStripMenuItem.Click += new System.EventHandler(LoadMessageToolStripMenuItem_Click);
            // 
            // _viewToolStripMenuItem
            // 
            _viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _designToolsWindowToolStripMenuItem});
            _viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            _viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            _viewToolStripMenuItem.Text = "&View";
            // 
            // _designToolsWindowToolStripMenuItem
            // 
            _designToolsWindowToolStripMenuItem.Image = Properties.Resources.Toolbox;
            _designToolsWindowToolStripMenuItem.Name = "designToolsWindowToolStripMenuItem";
            _designToolsWindowToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            _designToolsWindowToolStripMenuItem.Text = "Design &Tools Window";
            _designToolsWindowToolStripMenuItem.Click += new System.EventHandler(_designToolsButton_Click);
            // 
            // _toolsToolStripMenuItem
            // 
            _toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _searchToolStripMenuItem});
            _toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            _toolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            _toolsToolStripMenuItem.Text = "&Tools";
            // 
            // _searchToolStripMenuItem
            // 
            _searchToolStripMenuItem.Image = (global::System.Drawing.Image)(Obtanix.ToolKit.Properties.Resources.Search);
            _searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            _searchToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            _searchToolStripMenuItem.Text = "Search...";
            _searchToolStripMenuItem.Click += new System.EventHandler(SearchToolStripMenuItem_Click_1);
            // 
            // _helpToolStripMenuItem
            // 
            _helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _helpContentsToolStripMenuItem});
            _helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            _helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            _helpToolStripMenuItem.Text = "&Help";
            // 
            // _helpContentsToolStripMenuItem
            // 
            _helpContentsToolStripMenuItem.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.HelpContents;
            _helpContentsToolStripMenuItem.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _helpContentsToolStripMenuItem.Name = "helpContentsToolStripMenuItem";
            _helpContentsToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            _helpContentsToolStripMenuItem.Text = "&Help Contents...";
            _helpContentsToolStripMenuItem.Click += new System.EventHandler(_helpContentsButton_Click);
            // 
            // _mainToolStrip
            // 
            _mainToolStrip.ClickThrough = true;
            _mainToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            _mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            _saveToolStripButton,
            _cutToolStripButton,
            _copyToolStripButton,
            _pasteToolStripButton});
            _mainToolStrip.Location = new System.Drawing.Point(3, 24);
            _mainToolStrip.Name = "_mainToolStrip";
            _mainToolStrip.Size = new System.Drawing.Size(104, 25);
            _mainToolStrip.TabIndex = 8;
            _mainToolStrip.Text = "toolStrip1";
            _mainToolStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(ToolStrip1_ItemClicked);
            // 
            // _saveToolStripButton
            // 
            _saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            _saveToolStripButton.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Save;
            _saveToolStripButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _saveToolStripButton.Name = "saveToolStripButton";
            _saveToolStripButton.Size = new System.Drawing.Size(23, 22);
            _saveToolStripButton.Text = "Save";
            _saveToolStripButton.ToolTipText = "Save";
            _saveToolStripButton.Click += new System.EventHandler(_saveButton_Click);
            // 
            // _cutToolStripButton
            // 
            _cutToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            _cutToolStripButton.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Cut;
            _cutToolStripButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _cutToolStripButton.Name = "cutToolStripButton";
            _cutToolStripButton.Size = new System.Drawing.Size(23, 22);
            _cutToolStripButton.Text = "Cut";
            _cutToolStripButton.ToolTipText = "Cut";
            _cutToolStripButton.Click += new System.EventHandler(_cutButton_Click);
            // 
            // _copyToolStripButton
            // 
            _copyToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            _copyToolStripButton.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Copy;
            _copyToolStripButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _copyToolStripButton.Name = "copyToolStripButton";
            _copyToolStripButton.Size = new System.Drawing.Size(23, 22);
            _copyToolStripButton.Text = "Copy";
            _copyToolStripButton.ToolTipText = "Copy";
            _copyToolStripButton.Click += new System.EventHandler(_copyButton_Click);
            // 
            // _pasteToolStripButton
            // 
            _pasteToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            _pasteToolStripButton.Image = (global::System.Drawing.Image)Obtanix.ToolKit.Properties.Resources.Paste;
            _pasteToolStripButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            _pasteToolStripButton.Name = "pasteToolStripButton";
            _pasteToolStripButton.Size = new System.Drawing.Size(23, 22);
            _pasteToolStripButton.Text = "Paste";
            _pasteToolStripButton.ToolTipText = "Paste";
            _pasteToolStripButton.Click += new System.EventHandler(_pasteButton_Click);
            // 
            // _saveFileDialog
            // 
            _saveFileDialog.DefaultExt = "wset";
            _saveFileDialog.Filter = "Settings Files|*.wset";
            _saveFileDialog.Title = "Save Settings File";
            _saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(_saveFileDialog_FileOk);
            // 
            // _openFileDialog
            // 
            _openFileDialog.DefaultExt = "wset";
            _openFileDialog.Filter = "Settings Files|*.wset";
            _openFileDialog.Title = "Open Settings File";
            // 
            // _pageToolStrip
            // 
            _pageToolStrip.ClickThrough = true;
            _pageToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            _pageToolStrip.Location = new System.Drawing.Point(3, 49);
            _pageToolStrip.Name = "_pageToolStrip";
            _pageToolStrip.SelectedPage = new System.Guid("00000000-0000-0000-0000-000000000000");
            _pageToolStrip.Size = new System.Drawing.Size(429, 25);
            _pageToolStrip.TabIndex = 9;
            _pageToolStrip.Text = "toolStrip2";
            // 
            // _toolStripContainer1
            // 
            _toolStripContainer1.BottomToolStripPanel.Controls.Add(_statusStrip);
            _toolStripContainer1.ContentPanel.Controls.Add(_splitContainer2);
            _toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(712, 441);
            _toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            _toolStripContainer1.LeftToolStripPanelVisible = false;
            _toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            _toolStripContainer1.Name = "toolStripContainer1";
            _toolStripContainer1.RightToolStripPanelVisible = false;
            _toolStripContainer1.Size = new System.Drawing.Size(712, 537);
            _toolStripContainer1.TabIndex = 10;
            _toolStripContainer1.Text = "toolStripContainer1";
            // 
            // _toolStripContainer1.TopToolStripPanel
            // 
            _toolStripContainer1.TopToolStripPanel.Controls.Add(_mainMenuStrip);
            _toolStripContainer1.TopToolStripPanel.Controls.Add(_componentOrderingMenuStrip);
            _toolStripContainer1.TopToolStripPanel.Controls.Add(_pageMenuStrip);
            _toolStripContainer1.TopToolStripPanel.Controls.Add(_mainToolStrip);
            _toolStripContainer1.TopToolStripPanel.Controls.Add(_pageHistoryToolStrip);
            _toolStripContainer1.TopToolStripPanel.Controls.Add(_pageToolStrip);
            // 
            // _splitContainer2
            // 
            _splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            _splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            _splitContainer2.Location = new System.Drawing.Point(0, 0);
            _splitContainer2.Name = "splitContainer2";
            // 
            // _splitContainer2.Panel1
            // 
            _splitContainer2.Panel1Collapsed = true;
            _splitContainer2.Panel1MinSize = 164;
            // 
            // _splitContainer2.Panel2
            // 
            _splitContainer2.Panel2.Controls.Add(_separator2);
            _splitContainer2.Panel2.Controls.Add(_splitSeparator1);
            _splitContainer2.Size = new System.Drawing.Size(712, 441);
            _splitContainer2.SplitterDistance = 191;
            _splitContainer2.TabIndex = 1;
            _splitContainer2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(SplitContainer2_SplitterMoved);
            // 
            // _separator2
            // 
            _separator2.Dock = System.Windows.Forms.DockStyle.Left;
            _separator2.LineColor = System.Drawing.SystemColors.ControlDark;
            _separator2.Location = new System.Drawing.Point(0, 0);
            _separator2.Name = "separator2";
            _separator2.Orientation = Tool.Separator.Directions.Vertical;
            _separator2.Size = new System.Drawing.Size(4, 441);
            _separator2.TabIndex = 1;
            _separator2.TabStop = false;
            _separator2.Visible = false;
            // 
            // _splitSeparator1
            // 
            _splitSeparator1.Dock = System.Windows.Forms.DockStyle.Fill;
            _splitSeparator1.Location = new System.Drawing.Point(0, 0);
            _splitSeparator1.Name = "splitContainer1";
            _splitSeparator1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // _splitSeparator1.Panel1
            // 
            _splitSeparator1.Panel1.Controls.Add(_workspacePanel);
            // 
            // _splitSeparator1.Panel2
            // 
            _splitSeparator1.Panel2.Controls.Add(_footerPanel);
            _splitSeparator1.Size = new System.Drawing.Size(712, 441);
            _splitSeparator1.SplitterDistance = 350;
            _splitSeparator1.SplitterWidth = 3;
            _splitSeparator1.TabIndex = 0;
            // 
            // _workspacePanel
            // 
            _workspacePanel.BackColor = System.Drawing.SystemColors.AppWorkspace;
            _workspacePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _workspacePanel.Location = new System.Drawing.Point(0, 0);
            _workspacePanel.Name = "_workspacePanel";
            _workspacePanel.Size = new System.Drawing.Size(712, 350);
            _workspacePanel.TabIndex = 6;
            // 
            // _footerPanel
            // 
            _footerPanel.Controls.Add(_label1);
            _footerPanel.Controls.Add(_separator1);
            _footerPanel.Controls.Add(_notesTextBox);
            _footerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _footerPanel.Location = new System.Drawing.Point(0, 0);
            _footerPanel.Name = "_footerPanel";
            _footerPanel.Size = new System.Drawing.Size(712, 88);
            _footerPanel.TabIndex = 8;
            // 
            // _label1
            // 
            _label1.AutoSize = true;
            _label1.Location = new System.Drawing.Point(5, 6);
            _label1.Name = "label1";
            _label1.Size = new System.Drawing.Size(35, 13);
            _label1.TabIndex = 5;
            _label1.Text = "Notes";
            // 
            // _separator1
            // 
            _separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            _separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            _separator1.Location = new System.Drawing.Point(3, 0);
            _separator1.Name = "separator1";
            _separator1.Size = new System.Drawing.Size(706, 3);
            _separator1.TabIndex = 4;
            _separator1.TabStop = false;
            // 
            // _notesTextBox
            // 
            _notesTextBox.AcceptsReturn = true;
            _notesTextBox.AcceptsTab = true;
            _notesTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            _notesTextBox.Enabled = false;
            _notesTextBox.Location = new System.Drawing.Point(8, 23);
            _notesTextBox.Multiline = true;
            _notesTextBox.Name = "_notesTextBox";
            _notesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            _notesTextBox.Size = new System.Drawing.Size(704, 63);
            _notesTextBox.TabIndex = 2;
            _notesTextBox.TabStop = false;
            // 
            // _componentOrderingMenuStrip
            // 
            _componentOrderingMenuStrip.ClickThrough = true;
            _componentOrderingMenuStrip.Dock = System.Windows.Forms.DockStyle.None;
            _componentOrderingMenuStrip.Location = new System.Drawing.Point(0, 0);
            _componentOrderingMenuStrip.Name = "_componentOrderingMenuStrip";
            _componentOrderingMenuStrip.Size = new System.Drawing.Size(45, 24);
            _componentOrderingMenuStrip.TabIndex = 12;
            _componentOrderingMenuStrip.Text = "componentOrderingMenuStrip1";
            _componentOrderingMenuStrip.Visible = false;
            // 
            // _pageMenuStrip
            // 
            _pageMenuStrip.ClickThrough = true;
            _pageMenuStrip.Dock = System.Windows.Forms.DockStyle.None;
            _pageMenuStrip.Location = new System.Drawing.Point(0, 24);
            _pageMenuStrip.Name = "_pageMenuStrip";
            _pageMenuStrip.SelectedPage = new System.Guid("00000000-0000-0000-0000-000000000000");
            _pageMenuStrip.Size = new System.Drawing.Size(86, 24);
            _pageMenuStrip.TabIndex = 11;
            _pageMenuStrip.Text = "pageMenuStrip1";
            _pageMenuStrip.Visible = false;
            // 
            // _pageHistoryToolStrip
            // 
            _pageHistoryToolStrip.ClickThrough = true;
            _pageHistoryToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            _pageHistoryToolStrip.Location = new System.Drawing.Point(107, 24);
            _pageHistoryToolStrip.Name = "_pageHistoryToolStrip";
            _pageHistoryToolStrip.Size = new System.Drawing.Size(76, 25);
            _pageHistoryToolStrip.TabIndex = 13;
            // 
            // DesignedEditorForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(712, 537);
            Controls.Add(_toolStripContainer1);
            KeyPreview = true;
            MainMenuStrip = _mainMenuStrip;
            Name = "DesignedEditorForm";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = FormCaption;
            _statusStrip.ResumeLayout(false);
            _statusStrip.PerformLayout();
            _mainMenuStrip.ResumeLayout(false);
            _mainMenuStrip.PerformLayout();
            _mainToolStrip.ResumeLayout(false);
            _mainToolStrip.PerformLayout();
            _toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            _toolStripContainer1.BottomToolStripPanel.PerformLayout();
            _toolStripContainer1.ContentPanel.ResumeLayout(false);
            _toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            _toolStripContainer1.TopToolStripPanel.PerformLayout();
            _toolStripContainer1.ResumeLayout(false);
            _toolStripContainer1.PerformLayout();

            _splitContainer2.Panel2.ResumeLayout(false);
            _splitContainer2.ResumeLayout(false);
            _splitSeparator1.Panel1.ResumeLayout(false);
            _splitSeparator1.Panel2.ResumeLayout(false);
            _splitSeparator1.ResumeLayout(false);
            _footerPanel.ResumeLayout(false);
            _footerPanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
#pragma warning restore 1591
