/*
 * Hosts a SID project editor. On load it runs an open-project wizard, and if the user cancels, the
 * form hides and closes. Once a project is open, its document is handed to every category panel,
 * and picking an entry in the category list swaps the matching panel into the form. Save, Save As,
 * New/Open and closing all share the validation in IsValid and the save prompt, and saving a
 * changed document first increments its spec version. The current SidProjectDocument is the state
 * they all share: it stays null until the wizard succeeds and is also returned through GetService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Obtanix.SidBuilder.Wizard;

namespace Obtanix.SidBuilder
{
    public class SidBuilderForm : Form
    {
        /// <summary>
        /// Save dialog filter in "description|pattern" form, so the dialog lists and appends only
        /// the wsid_prj extension.
        /// </summary>
        private const string SidProjectFileFilter = "SID project files (*.wsid_prj)|*.wsid_prj";

        private IContainer _components;
        private ListView _categoryListView;
        private ImageList _categoryListViewImageList;
        private ToolStripStatusLabel _statusStripStatusLabel;
        /// <summary>
        /// A separate owned window rather than a panel; the user can close and dispose it, so the
        /// Parameter Explorer menu handler rebuilds it when needed.
        /// </summary>
        private ParameterExplorerForm _allItemsExplorer;
        private ItemsPanel _itemsPanel;
        private ComputedItemsPanel _computedItemsPanel;
        private GroupsPanel _groupsPanel;
        private FunctionsPanel _functionsPanel;
        private SecurityProtocolPanel _securityProtocolPanel;
        private ApplicationPropertiesPanel _applicationPropertiesPanel;
        private LookupTablePanel _lookupTablePanel;
        private EventStatusPanel _eventStatusPanel;
        private SidProjectDocument _sidProjectDocument;
        private StatusStrip _statusStrip;
        private Panel _centerPanel;
        /// <summary>
        /// Order matches the category list items exactly (Parameters, Computed Parameters,
        /// Application Properties, Security, Groups, Functions, Lookup Tables, Event Status), so a
        /// selected list index maps straight to a panel.
        /// </summary>
        private Control[] _panels;
        private MenuStripEx _mainMenuStrip;
        private ToolStripMenuItem _fileToolStripMenuItem;
        private ToolStripMenuItem _newOpenToolStripMenuItem;
        private ToolStripSeparator _toolStripSeparator1;
        private ToolStripMenuItem _saveToolStripMenuItem;
        private ToolStripMenuItem _saveAsToolStripMenuItem;
        private ToolStripSeparator _toolStripSeparator2;
        private ToolStripMenuItem _createSIDToolStripMenuItem;
        private ToolStripSeparator _toolStripSeparator3;
        private ToolStripMenuItem _exitToolStripMenuItem;
        private ToolStripMenuItem _viewToolStripMenuItem;
        private ToolStripMenuItem _parameterExplorerToolStripMenuItem;
        /// <summary>
        /// The control currently filling the area right of the category list; it starts as
        /// _centerPanel, which acts as a placeholder that supplies bounds for the first panel
        /// shown.
        /// </summary>
        private Control _currentPanel;
        /// <summary>
        /// Only the three-argument constructor sets this; it is passed to the wizard and is null
        /// when the parameterless constructor is used.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Initial folder for Save As; updated after a confirmed Save As dialog and reported
        /// through SidSpecFileDirectoryChanged.
        /// </summary>
        private string _sidSpecFileDirectory;
        private string _lastUsedObjectFile;
        /// <summary>
        /// Set after the first InitializePanels so opening another project does not register the
        /// same cross-panel listeners twice.
        /// </summary>
        private bool _panelListenersAdded;

        #region Constructor / Destructor
        /// <summary>
        /// Builds the controls first, then the category panels; the panels exist from here on but
        /// join the form's Controls only when selected.
        /// </summary>
        public SidBuilderForm()
        {
            InitializeComponent();
            Icon = Properties.Resources.SidBuilderIcon;
            CreatePanels();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so all controls and panels exist before these
        /// settings are stored.
        /// </summary>
        public SidBuilderForm( IServiceProvider serviceProvider,
                               string sidSpecFileDirectory,
                               string lastUsedObjectFile )
            : this()
        {
            _serviceProvider = serviceProvider;
            _sidSpecFileDirectory = sidSpecFileDirectory;
            _lastUsedObjectFile = lastUsedObjectFile;
        }

        /// <summary>
        /// Disposes the components container, which owns the category image list created in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( !IsDisposed && disposing )
            {
                if( _components != null )
                    _components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Public Events and Properties
        /// <summary>
        /// Raised with the explorer window each time it is created or re-created, so a host can
        /// track or place it.
        /// </summary>
        public event Action<Form> ParametersExplorerWindowCreated;

        public event Action<string> SidSpecFileDirectoryChanged;

        public event Action<string> LastUsedObjectFileChanged;

        public event Action SidProjectOpened;
        #endregion

        #region Form Event Handlers 
        /// <summary>
        /// Image indexes on the list items refer to the keys set further down, e.g. both parameter
        /// categories use index 3 (Items.png). The category list starts disabled and is enabled
        /// only after a project opens.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new Container();
            ListViewItem listViewItem1 = new ListViewItem( "Parameters", 3 );
            ListViewItem listViewItem2 = new ListViewItem( "Computed Parameters", 3 );
            ListViewItem listViewItem3 = new ListViewItem( "Application Properties", 0 );
            ListViewItem listViewItem4 = new ListViewItem( "Security", 1 );
            ListViewItem listViewItem5 = new ListViewItem( "Groups", 2 );
            ListViewItem listViewItem6 = new ListViewItem( "Functions", 4 );
            ListViewItem listViewItem7 = new ListViewItem( "Lookup Tables", 5 );
            ListViewItem listViewItem8 = new ListViewItem( "Event Status", 6 );

            var resources = new ComponentResourceManager( typeof( SidBuilderForm ) );

            _statusStrip = new StatusStrip();
            _statusStripStatusLabel = new ToolStripStatusLabel();
            _categoryListView = new ListView();
            _categoryListViewImageList = new ImageList( _components );
            _centerPanel = new Panel();
            _mainMenuStrip = new MenuStripEx();
            _fileToolStripMenuItem = new ToolStripMenuItem();
            _newOpenToolStripMenuItem = new ToolStripMenuItem(); 
            _toolStripSeparator1 = new ToolStripSeparator();
            _saveToolStripMenuItem = new ToolStripMenuItem();
            _saveAsToolStripMenuItem = new ToolStripMenuItem();
            _toolStripSeparator2 = new ToolStripSeparator();
            _createSIDToolStripMenuItem = new ToolStripMenuItem();
            _toolStripSeparator3 = new ToolStripSeparator();
            _exitToolStripMenuItem = new ToolStripMenuItem();
            _viewToolStripMenuItem = new ToolStripMenuItem();
            _parameterExplorerToolStripMenuItem = new ToolStripMenuItem();
            _statusStrip.SuspendLayout();
            _mainMenuStrip.SuspendLayout();
            SuspendLayout();

            //
            // statusStrip1
            //
            _statusStrip.Items.AddRange( new ToolStripItem[] {_statusStripStatusLabel} );
            _statusStrip.Location = new System.Drawing.Point( 0, 505 );
            _statusStrip.Name = "_statusStrip";
            _statusStrip.RenderMode = ToolStripRenderMode.Professional;
            _statusStrip.Size = new System.Drawing.Size( 692, 22 );
            _statusStrip.TabIndex = 0;

            _statusStripStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            _statusStripStatusLabel.BorderStyle = Border3DStyle.Sunken;
            _statusStripStatusLabel.Name = "_statusStripStatusLabel";
            _statusStripStatusLabel.Size = new System.Drawing.Size( 677, 17 );
            _statusStripStatusLabel.Spring = true;
            _statusStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // _categoryListView
            //
            _categoryListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _categoryListView.BackColor = System.Drawing.SystemColors.Control;
            _categoryListView.BorderStyle = BorderStyle.FixedSingle;
            _categoryListView.Items.AddRange( new ListViewItem[]
                                             {
                                                 listViewItem1,
                                                 listViewItem2,
                                                 listViewItem3,
                                                 listViewItem4,
                                                 listViewItem5,
                                                 listViewItem6,
                                                 listViewItem7,
                                                 listViewItem8
                                             } );

            _categoryListView.Enabled = false;
            _categoryListView.ForeColor = System.Drawing.SystemColors.WindowText;
            _categoryListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listViewItem8.ToolTipText = "Event Status";

            _categoryListView.LargeImageList = _categoryListViewImageList;
            _categoryListView.Location = new System.Drawing.Point( 0, 27 );
            _categoryListView.MultiSelect = false;
            _categoryListView.Name = "_categoryListView";
            _categoryListView.Size = new System.Drawing.Size( 78, 478 );
            _categoryListView.SmallImageList = _categoryListViewImageList;
            _categoryListView.TabIndex = 15;
            _categoryListView.UseCompatibleStateImageBehavior = false;
            _categoryListView.SelectedIndexChanged +=
                new EventHandler( _categoryListView_SelectedIndexChanged );

            _categoryListViewImageList.ImageStream = (ImageListStreamer) resources.GetObject( "_categoryListViewImageList.ImageStream" );
            _categoryListViewImageList.TransparentColor = System.Drawing.Color.White;
            _categoryListViewImageList.Images.SetKeyName( 0, "Window.png" );
            _categoryListViewImageList.Images.SetKeyName( 1, "Lock.png" );
            _categoryListViewImageList.Images.SetKeyName( 2, "Groups.png" );
            _categoryListViewImageList.Images.SetKeyName( 3, "Items.png" );
            _categoryListViewImageList.Images.SetKeyName( 4, "Function.png" );
            _categoryListViewImageList.Images.SetKeyName( 5, "Table2D.png" );
            _categoryListViewImageList.Images.SetKeyName( 6, "Bell.png" );
            //
            // _centerPanel
            //
            _centerPanel.Anchor =
                AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _centerPanel.Location = new System.Drawing.Point( 76, 27 );
            _centerPanel.Name = "_centerPanel";
            _centerPanel.Padding = new Padding( 5, 0, 0, 0 );
            _centerPanel.Size = new System.Drawing.Size( 617, 478 );
            _centerPanel.TabIndex = 16;
            //
            // mainMenuStrip1
            //
            _mainMenuStrip.ClickThrough = true;
            _mainMenuStrip.Items.AddRange( new ToolStripItem[] {_fileToolStripMenuItem, _viewToolStripMenuItem} );
            _mainMenuStrip.Location = new System.Drawing.Point( 0, 0 );
            _mainMenuStrip.Name = "_mainMenuStrip";
            _mainMenuStrip.Size = new System.Drawing.Size( 692, 24 );
            _mainMenuStrip.TabIndex = 17;
            _mainMenuStrip.Text = "menuStrip1";

            _fileToolStripMenuItem.DropDownItems.AddRange( new ToolStripItem[]
                                                          {
                                                              _newOpenToolStripMenuItem,
                                                              _toolStripSeparator1,
                                                              _saveToolStripMenuItem,
                                                              _saveAsToolStripMenuItem,
                                                              _toolStripSeparator2,
                                                              _createSIDToolStripMenuItem,
                                                              _toolStripSeparator3,
                                                              _exitToolStripMenuItem
                                                          } );
            _fileToolStripMenuItem.Name = "_fileToolStripMenuItem";
            _fileToolStripMenuItem.Size = new System.Drawing.Size( 35, 20 );
            _fileToolStripMenuItem.Text = "&File";

            _newOpenToolStripMenuItem.Image = Properties.Resources.Open;
            _newOpenToolStripMenuItem.Name = "_newOpenToolStripMenuItem";
            _newOpenToolStripMenuItem.Size = new System.Drawing.Size( 150, 22 );
            _newOpenToolStripMenuItem.Text = "&New/Open...";
            _newOpenToolStripMenuItem.Click += new EventHandler( _designSidMenuItem_Click );

            _toolStripSeparator1.Name = "toolStripSeparator1";
            _toolStripSeparator1.Size = new System.Drawing.Size( 147, 6 );

            _saveToolStripMenuItem.Image = Properties.Resources.Save;
            _saveToolStripMenuItem.Name = "_saveToolStripMenuItem";
            _saveToolStripMenuItem.Size = new System.Drawing.Size( 150, 22 );
            _saveToolStripMenuItem.Text = "&Save";
            _saveToolStripMenuItem.Click += new EventHandler( _fileSaveMenuItem_Click );

            _saveAsToolStripMenuItem.Name = "_saveAsToolStripMenuItem";
            _saveAsToolStripMenuItem.Size = new System.Drawing.Size( 150, 22 );
            _saveAsToolStripMenuItem.Text = "Save &As...";
            _saveAsToolStripMenuItem.Click += new EventHandler( _fileSaveAsMenuItem_Click );

            _toolStripSeparator2.Name = "toolStripSeparator2";
            _toolStripSeparator2.Size = new System.Drawing.Size( 147, 6 );

            _createSIDToolStripMenuItem.Name = "_createSIDToolStripMenuItem";
            _createSIDToolStripMenuItem.Size = new System.Drawing.Size( 150, 22 );
            _createSIDToolStripMenuItem.Text = "&Create SID...";
            _createSIDToolStripMenuItem.Click += new EventHandler( _createSidMenuItem_Click );

            _toolStripSeparator3.Name = "toolStripSeparator3";
            _toolStripSeparator3.Size = new System.Drawing.Size( 147, 6 );

            _exitToolStripMenuItem.Name = "_exitToolStripMenuItem";
            _exitToolStripMenuItem.Size = new System.Drawing.Size( 150, 22 );
            _exitToolStripMenuItem.Text = "E&xit";
            _exitToolStripMenuItem.Click += new EventHandler( _fileExitmenuItem_Click );

            _viewToolStripMenuItem.DropDownItems.AddRange( new ToolStripItem[]
                                                          {
                                                              _parameterExplorerToolStripMenuItem
                                                          } );
            _viewToolStripMenuItem.Name = "_viewToolStripMenuItem";
            _viewToolStripMenuItem.Size = new System.Drawing.Size( 41, 20 );
            _viewToolStripMenuItem.Text = "&View";

            _parameterExplorerToolStripMenuItem.Name = "_parameterExplorerToolStripMenuItem";
            _parameterExplorerToolStripMenuItem.Size = new System.Drawing.Size( 178, 22 );
            _parameterExplorerToolStripMenuItem.Text = "&Parameter Explorer";
            _parameterExplorerToolStripMenuItem.Click +=
                new EventHandler( _parameterExplorerMenuItem_Click );

            AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size( 692, 527 );
            Controls.Add( _centerPanel );
            Controls.Add( _categoryListView );
            Controls.Add( _statusStrip );
            Controls.Add( _mainMenuStrip );
            MainMenuStrip = _mainMenuStrip;
            Name = "SidBuilderForm";
            StartPosition = FormStartPosition.Manual;
            Text = "SID Builder";
            _statusStrip.ResumeLayout( false );
            _statusStrip.PerformLayout();
            _mainMenuStrip.ResumeLayout( false );
            _mainMenuStrip.PerformLayout();
            ResumeLayout( false );
            PerformLayout();
        }

        /// <summary>
        /// Panels are created once per form and reused for every project; InitializePanels rebinds
        /// them to each newly opened document.
        /// </summary>
        private void CreatePanels()
        {
            _allItemsExplorer = new ParameterExplorerForm();
            _itemsPanel = new ItemsPanel();
            _computedItemsPanel = new ComputedItemsPanel();
            _functionsPanel = new FunctionsPanel();
            _securityProtocolPanel = new SecurityProtocolPanel();
            _groupsPanel = new GroupsPanel();
            _lookupTablePanel = new LookupTablePanel();
            _applicationPropertiesPanel = new ApplicationPropertiesPanel();
            _eventStatusPanel = new EventStatusPanel();
            _panels = new Control[] {_itemsPanel,
                                     _computedItemsPanel,
                                     _applicationPropertiesPanel,
                                     _securityProtocolPanel,
                                     _groupsPanel,
                                     _functionsPanel,
                                     _lookupTablePanel,
                                     _eventStatusPanel};
        }

        /// <summary>
        /// Requests for SidProjectDocument return the current document, null before a project is
        /// opened; other service types go to the base implementation.
        /// </summary>
        protected override object GetService( Type service )
        {
            if( service == typeof( SidProjectDocument ) )
                return _sidProjectDocument;

            return base.GetService( service );
        }

        /// <summary>
        /// Returns true when the caller may discard or replace the current project. With no
        /// document or no changes it returns at once. Cancel stops; No continues without saving;
        /// Yes must pass validation and then leave the document unchanged after Save, so a
        /// cancelled Save As dialog (HasChanged still true) also stops.
        /// </summary>
        private bool SaveCurrentAndContinue()
        {
            if( _sidProjectDocument == null )
                return true;

            if( !_sidProjectDocument.HasChanged )
                return true;

            DialogResult result = MessageBox.Show( this,
                                                  "Do you wish to save changes to " +
                                                  _sidProjectDocument.FileName + "?",
                                                  "SID Builder",
                                                  MessageBoxButtons.YesNoCancel,
                                                  MessageBoxIcon.Question );
            if( result == DialogResult.Cancel )
                return false;

            if( result == DialogResult.Yes )
            {
                if( !IsValid() )
                    return false;
                Save();
                return !_sidProjectDocument.HasChanged;
            }

            return true;
        }

        /// <summary>
        /// A document that was never saved goes through SaveAs for a file name. A changed document
        /// gets its spec version incremented, after a notice to the user, before it is written.
        /// </summary>
        private void Save()
        {
            if( _sidProjectDocument == null )
                return;

            if( _sidProjectDocument.IsNewSpec )
            {
                SaveAs();
                return;
            }

            if( _sidProjectDocument.HasChanged )
            {
                MessageBox.Show( this,
                                "Changes that have been made required that the SID Project "
                                + "Version change.",
                                "SID Builder",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information );

                _sidProjectDocument.IncrementSidSpecVersion();
            }

            Cursor = Cursors.WaitCursor;

            try
            {
                var fileinfo = new FileInfo(_sidProjectDocument.FileName);
                // The comparison is case-sensitive. Example: "proj.sid_spec" has a 13-character
                // name; removing 8 leaves "proj.", and appending "wsid_prj" gives "proj.wsid_prj"
                // in the same folder.
                if (fileinfo.Extension.Equals(".sid_spec"))
                {
                    // Strip sid_spec from end, keeping the dot.
                    var fileName = fileinfo.Name.Substring(0, fileinfo.Name.Length - 8); 
                    var newFileName = Path.Combine(fileinfo.DirectoryName, fileName + "wsid_prj");
                    var message =
                        $"The extension of \"sid_spec\" is no longer the supported extension.\nThe currently supported extension is \"wsid_prj\".\nThe new file name will be:\n{newFileName}";
                    MessageBox.Show(this, message, "Filename extension change.",
                        MessageBoxButtons.OK);
                    _sidProjectDocument.SaveAs(newFileName);
                }
                else
                {
                    _sidProjectDocument.Save();
                }
                // Refreshes the title from the document, whose file name may now be the converted
                // one.
                SetTitleText( _sidProjectDocument.FileName );
            }
            catch( Exception e )
            {
                // Failures are shown to the user rather than rethrown; the finally block restores
                // the cursor either way.
                ShowErrorDialog( "Error while saving SID Project file: " + e.Message );
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Lets the user choose the target file and writes the document there; a dialog that is not
        /// confirmed with OK leaves the document and its version untouched.
        /// </summary>
        private void SaveAs()
        {
            if( _sidProjectDocument == null )
                return;

            var saveDlg = new SaveFileDialog();
            try
            {
                // Directory.Exists is false for a missing or null path, so the dialog then opens
                // on the desktop.
                saveDlg.InitialDirectory = Directory.Exists( _sidSpecFileDirectory )
                                               ? _sidSpecFileDirectory
                                               : Environment.GetFolderPath(
                                                   Environment.SpecialFolder.Desktop );
                saveDlg.Filter = SidProjectFileFilter;
                saveDlg.RestoreDirectory = true;
                var fileinfo = new FileInfo(_sidProjectDocument.FileName);

                // Here 9 characters are removed, including the dot: "proj.sid_spec" becomes
                // "proj", and the dialog's filter supplies the wsid_prj extension.
                if (fileinfo.Extension.Equals(".sid_spec"))
                {
                    // Strip .sid_spec from end.
                    var fileName = fileinfo.Name.Substring(0, fileinfo.Name.Length - 9);
                    saveDlg.FileName = fileName;
                }
                else
                {
                    // Any other extension keeps the document's full current path as the suggested
                    // name.
                    saveDlg.FileName = _sidProjectDocument.FileName;
                }
                var dlgResult = saveDlg.ShowDialog();
                if( dlgResult == DialogResult.OK )
                {
                    // The chosen folder is stored and reported before writing, so it is kept even
                    // if the write below fails.
                    _sidSpecFileDirectory = Path.GetDirectoryName( saveDlg.FileName );
                    SidSpecFileDirectoryChanged?.Invoke(_sidSpecFileDirectory);

                    Cursor = Cursors.WaitCursor;

                    // specification document automatically saved and reassigned
                    if( _sidProjectDocument.HasChanged )
                        _sidProjectDocument.IncrementSidSpecVersion();

                    _sidProjectDocument.SaveAs( saveDlg.FileName );
                    SetTitleText( saveDlg.FileName );
                }
            }
            catch( Exception x )
            {
                ShowErrorDialog( "Error while saving SID Project file: " + x.Message );
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Collects validation messages into the dialog and shows it only when the document is
        /// invalid or produced any message. Cancel blocks the save; otherwise only errors block it,
        /// so a result with warnings alone still returns true.
        /// </summary>
        private bool IsValid()
        {
            if( _sidProjectDocument == null )
                return false;

            var errorDialog = new SpecificationErrorsDialog();
            if( !_sidProjectDocument.IsValid( errorDialog.UserMessages ) ||
                errorDialog.UserMessages.ContainsMessages )
            {
                using( errorDialog )
                {
                    if( errorDialog.ShowDialog( this ) == DialogResult.Cancel )
                        return false;
                }

                return errorDialog.UserMessages.ErrorCount == 0;
            }

            // no errors
            return true;
        }

        /// <summary>
        /// Subscribed to the document's OnChanged, so the title's "*" marker and version follow
        /// every edit.
        /// </summary>
        private void SidProjectChanged()
        {
            if( _sidProjectDocument != null )
                SetTitleText( _sidProjectDocument.FileName );
            else
                SetTitleText( string.Empty );
        }

        /// <summary>
        /// Example: "C:\p\proj.wsid_prj", changed, version 3 gives "SID Builder - proj* - Version
        /// 3". A non-empty name requires a non-null document, which the null branch of
        /// SidProjectChanged satisfies by passing an empty string.
        /// </summary>
        private void SetTitleText( string fileName )
        {
            if( string.IsNullOrEmpty( fileName ) )
            {
                Text = "SID Builder";
                return;
            }

            Text = "SID Builder - " + Path.GetFileNameWithoutExtension( fileName );

            if( _sidProjectDocument.HasChanged )
                Text += "*";

            Text += " - Version " + _sidProjectDocument.SidSpecVersion;
        }

        /// <summary>
        /// Shows the wizard modally and returns true unless it was cancelled. On success the
        /// wizard's model replaces the current document, panels are rebound, and the menu commands
        /// that need a project are enabled.
        /// </summary>
        private bool RunSidProjectWizard()
        {
            using( var wizardUI = new WizardUI( "Open SID Project", Properties.Resources.SidBuilder_48x48 ) )
            {
                using( var wizard = new SidBuildWizard( wizardUI,
                                                        _serviceProvider,
                                                        _lastUsedObjectFile ) )
                {
                    // Forwards the wizard's object-file choice to this form's host while the
                    // wizard is still open.
                    wizard.LastUsedObjectFileChanged += lastUsedObjectFile =>
                    {
                        _lastUsedObjectFile = lastUsedObjectFile;
                        LastUsedObjectFileChanged?.Invoke( _lastUsedObjectFile );
                    };
                    wizardUI.ShowDialog( this );
                    if( !wizard.Cancelled )
                    {
                        _sidProjectDocument = wizard.SidSpecFileModel;
                        SidProjectOpened?.Invoke();

                        _sidProjectDocument.OnChanged += SidProjectChanged;

                        InitializePanels();

                        _categoryListView.Enabled = true;

                        // Each deselection raises SelectedIndexChanged, which returns early on an
                        // empty selection. Selecting item 0 afterwards always raises it again, so
                        // the Parameters panel is shown bound to the new document even if it was
                        // already selected.
                        while( _categoryListView.SelectedItems.Count > 0 )
                            _categoryListView.SelectedItems[0].Selected = false;

                        _categoryListView.Items[0].Selected = true;

                        _allItemsExplorer.Show();
                        _saveToolStripMenuItem.Enabled = true;
                        _saveAsToolStripMenuItem.Enabled = true;
                        _createSIDToolStripMenuItem.Enabled = true;
                        Focus();

                        SetTitleText( wizard.ProjectFileName );
                    }
                    return !wizard.Cancelled;
                }
            }
        }

        //If panel is Lookup table, check new item status, and refresh.
        public void OnPanelChanged( object panel )
        {
            // Called from the selection handler before the panel is shown, so the lookup table
            // panel is rebuilt from the current documents each time it is opened.
            if( panel == _lookupTablePanel )
                if( _sidProjectDocument != null ) // Sometimes it can be null.
                    _lookupTablePanel.Initialize( _sidProjectDocument.SidSpecDocument,
                                                  _sidProjectDocument.AllItemsSidDocument );
        }

        /// <summary>
        /// Binds every panel and the explorer to the current document's two sub-documents. The
        /// explorer is initialized first because the computed panel's descriptor listener points at
        /// it. Multicast listeners are added only on the first call, while single-delegate
        /// properties are assigned on every call.
        /// </summary>
        private void InitializePanels()
        {
            _allItemsExplorer.Owner = this;
            _allItemsExplorer.Initialize( _sidProjectDocument.AllItemsSidDocument, _sidProjectDocument.SidSpecDocument );

            ParametersExplorerWindowCreated?.Invoke( _allItemsExplorer );

            _itemsPanel.Initialize( _sidProjectDocument.AllItemsSidDocument, _sidProjectDocument.SidSpecDocument );
            if( !_panelListenersAdded )
            {
                // Before an item is removed, the groups, functions and lookup table panels can
                // each veto it; after removal, the groups and computed panels are notified.
                _itemsPanel.AddItemRemovedListener( _groupsPanel.ItemRemoved );
                _itemsPanel.AddItemRemoveQueryListener( _groupsPanel.IsOkToRemoveItem );
                _itemsPanel.AddItemRemoveQueryListener( _functionsPanel.IsOkToRemoveItem );
                _itemsPanel.AddItemRemoveQueryListener( _lookupTablePanel.IsOkToRemoveItem );
                _itemsPanel.AddItemRemovedListener( _computedItemsPanel.ItemRemoved );

                // Items created in the computed and lookup table panels, and through the groups
                // panel's listener, are passed to the items panel.
                _computedItemsPanel.AddItemAddedListener( _itemsPanel.ItemAdded );
            }
            _computedItemsPanel.DescriptorsChangeListener = _allItemsExplorer.ComputedDescriptorsChanged;
            _computedItemsPanel.Initialize( _sidProjectDocument.SidSpecDocument );

            _functionsPanel.Initialize( _sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument );
            _securityProtocolPanel.Initialize( _sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument );
            _groupsPanel.ItemAddedListener = _itemsPanel.ItemAdded;
            _groupsPanel.Initialize( _sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument );
            if( !_panelListenersAdded )
                _lookupTablePanel.AddItemAddedListener( _itemsPanel.ItemAdded );
            // Set between the two guarded blocks, so both see false on the first call and true
            // afterwards.
            _panelListenersAdded = true;
            _lookupTablePanel.Initialize( _sidProjectDocument.SidSpecDocument,
                                          _sidProjectDocument.AllItemsSidDocument );
            _applicationPropertiesPanel.Initialize( _sidProjectDocument.AllItemsSidDocument, _sidProjectDocument.SidSpecDocument );
            _eventStatusPanel.Initialize( _sidProjectDocument.SidSpecDocument, _sidProjectDocument.AllItemsSidDocument );
            // For the first project, the first selected panel copies its bounds from _centerPanel,
            // and _centerPanel is removed from Controls when that panel is added.
            if( _currentPanel == null )
                _currentPanel = _centerPanel;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The wizard runs before base.OnLoad, so if it is cancelled the form closes without
        /// raising its Load event.
        /// </summary>
        protected override void OnLoad( EventArgs e )
        {
            if( !RunSidProjectWizard() )
            {
                Visible = false;
                Close();
                return;
            }
            base.OnLoad( e );
        }

        /// <summary>
        /// With no document open, closing proceeds without a prompt.
        /// </summary>
        protected override void OnClosing( CancelEventArgs e )
        {
            if( _sidProjectDocument == null )
                return;

            if( _sidProjectDocument.HasChanged )
            {
                DialogResult dlgResult = MessageBox.Show( this,
                                                         "Do you wish to save changes?",
                                                         "SID Builder",
                                                         MessageBoxButtons.YesNoCancel,
                                                         MessageBoxIcon.Question,
                                                         MessageBoxDefaultButton.Button1
                    );
                if( dlgResult == DialogResult.Cancel )
                    e.Cancel = true;
                else if( dlgResult == DialogResult.Yes )
                    if( IsValid() )
                    {
                        Save();
                        // Close is cancelled when the save left changes, for example when a Save
                        // As dialog was dismissed.
                        e.Cancel = _sidProjectDocument.HasChanged;
                    }
                    else
                        e.Cancel = true;
            }
            base.OnClosing( e );
        }

        protected override void OnClosed( EventArgs e )
        {
            base.OnClosed( e );
        }

        private void ShowErrorDialog( string errorString )
        {
            MessageBox.Show( this, errorString, "SID Project", MessageBoxButtons.OK, MessageBoxIcon.Error );
        }

        /// <summary>
        /// The new panel takes the current panel's bounds before the current one is removed from
        /// the form. On the first selection that current control is _centerPanel, which leaves the
        /// form for good. Anchoring on all sides makes the panel resize with the window.
        /// </summary>
        private void _categoryListView_SelectedIndexChanged( object sender, EventArgs e )
        {
            // An empty selection, which occurs during the deselection loop in RunSidProjectWizard,
            // returns after this and leaves the current panel in place.
            _centerPanel.Controls.Clear();

            if( _categoryListView.SelectedIndices.Count == 0 )
                return;

            _panels[_categoryListView.SelectedIndices[0]].Bounds = _currentPanel.Bounds;
            OnPanelChanged( _panels[_categoryListView.SelectedIndices[0]] );
            Controls.Remove( _currentPanel );
            _currentPanel = _panels[_categoryListView.SelectedIndices[0]];
            Controls.Add( _panels[_categoryListView.SelectedIndices[0]] );
            _currentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        /// <summary>
        /// If the user cancels the wizard here, the whole form closes, even when a project was
        /// already open.
        /// </summary>
        private void _designSidMenuItem_Click( object sender, EventArgs e )
        {
            // save current
            if( !SaveCurrentAndContinue() )
                return;

            if( !RunSidProjectWizard() )
            {
                Visible = false;
                Close();
                return;
            }
        }

        /// <summary>
        /// Save and Save As both run only after validation passes or the user accepts warnings.
        /// </summary>
        private void _fileSaveMenuItem_Click( object sender, EventArgs e )
        {
            if( IsValid() )
                Save();
        }

        private void _fileSaveAsMenuItem_Click( object sender, EventArgs e )
        {
            if( IsValid() )
                SaveAs();
        }

        /// <summary>
        /// Creating a SID file requires the project to be saved with no pending changes;
        /// WriteToSidFile returns the name shown in the confirmation.
        /// </summary>
        private void _createSidMenuItem_Click( object sender, EventArgs e )
        {
            if( _sidProjectDocument.IsNewSpec || _sidProjectDocument.HasChanged )
            {
                MessageBox.Show( this,
                                "You must save changes to the SID Project File before "
                                + "creating a SID File.",
                                "Information",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning );
                return;
            }

            Cursor = Cursors.WaitCursor;

            try
            {
                string sidName = _sidProjectDocument.WriteToSidFile();
                MessageBox.Show( this,
                                sidName + " was created.",
                                "Sid File Created",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information );
            }
            catch( Exception x )
            {
                ShowErrorDialog( "Error while creating SID file: " + x.Message );
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void _fileExitmenuItem_Click( object sender, EventArgs e )
        {
            Close();
        }

        private void _parameterExplorerMenuItem_Click( object sender, EventArgs e )
        {
            // The explorer form may have been closed and disposed by the user, so it is rebuilt;
            // the new one is initialized with the open project's documents.
            if( _allItemsExplorer == null || _allItemsExplorer.IsDisposed )
            {
                _allItemsExplorer = new ParameterExplorerForm();
                if( _sidProjectDocument != null )
                {
                    _allItemsExplorer.Initialize( _sidProjectDocument.AllItemsSidDocument, _sidProjectDocument.SidSpecDocument );
                    // The computed panel's listener is moved to the new window so descriptor
                    // changes reach the live explorer.
                    _computedItemsPanel.DescriptorsChangeListener = _allItemsExplorer.ComputedDescriptorsChanged;
                }
                ParametersExplorerWindowCreated?.Invoke( _allItemsExplorer );
                _allItemsExplorer.Owner = this;
            }
            // Activate brings the window to the front when it was already shown but hidden behind
            // other windows.
            _allItemsExplorer.Show();
            _allItemsExplorer.Activate();
        }
        #endregion

    }
}
