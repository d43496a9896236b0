/*
 * Hosts a settings file in a window that switches between a run mode, where a SettingsPageView
 * shows pages and the file can be saved, exported and annotated, and a design mode, where a
 * designer host surface edits the pages. The constructor wires the page navigation controllers
 * before creating the page view, and every navigation request from the menus, tool strips and
 * history strip ends in GoToPage. Switching modes saves the current page's state, stops the old
 * page view's sharing subscriptions, swaps in a new page view and returns to the same page.
 * Opening and closing a file toggle the file menu, the notes box and the menu items that depend on
 * a loaded file. Saving makes a backup first and restores it if the save fails; the form also
 * serves as a service provider, handing out itself, the user interaction object, a few outer
 * services and, in design mode, the host surface's services.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Obtanix.Settings;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Localize;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Displays the main form.
    /// </summary>
    /// <remarks>Can be used in run mode or design mode depending on the settings.</remarks>
    public partial class DesignedEditorForm : System.Windows.Forms.Form, IServiceProvider, IWriteConstraintChangeService, IWin32WindowService, IPagesService
    {
        #region Private Members

        private delegate void MainFormDelegate();
        private delegate DialogResult OpenFileDialogDelegate();

        /// <summary>
        /// Initial caption used by the designer code; the constructor replaces it with the title
        /// factory's title.
        /// </summary>
        private const string FormCaption = "Settings Editor";

        /// <summary>
        /// The page view in use. In run mode it is created here; in design mode it is the designer
        /// host's root component, so it is replaced on each mode switch.
        /// </summary>
        private SettingsPageView _pageView;
        /// <summary>
        /// Non-null only in design mode; many members test it to tell which mode the form is in.
        /// </summary>
        private HostControl _hostControl;
        private SettingsView _settingsView;
        /// <summary>
        /// Raises SharingUpdated, which the page view and page tool strip listen to while they are
        /// current.
        /// </summary>
        private readonly ToolDocument _toolDocument;

        /// <summary>
        /// The configuration currently associated with this form.
        /// </summary>
        /// <remarks>Can be null if no configuration is current.</remarks>
        private SettingsFile _settingsFile;

        /// <summary>
        /// Keeps track of the last pressed save button.
        /// </summary>
        /// <remarks>If set to OK, the save file event was called via a save as.
        /// If set to Cancel, the save file event was canceled and should not be propagated up.
        /// </remarks>
        private DialogResult _saveResult;

        /// <summary>
        /// Both page collection controllers raise ViewPageRequested, which is routed to GoToPage;
        /// only the tool strip one also listens to sharing updates.
        /// </summary>
        private PageCollectionUIController _pageToolStripUI;
        private PageCollectionUIController _pageMenuStripUI;
        private PageHistoryUIController _pageHistoryToolStripUI;

        /// <summary>
        /// Only consulted for ILicenseProvider and DataLogProvider requests in GetService.
        /// </summary>
        private readonly IServiceProvider _serviceProvider = null;
        /// <summary>
        /// Exists only while design mode is active; created and disposed in DesignMenuItemsVisible.
        /// </summary>
        private ComponentOrderingUIController _componentOrderingMenuStripUI;
        private readonly IUserInteraction _userInteraction;
        private readonly SettingsEditorTitleFactory _titleFactory;
        /// <summary>
        /// Backup of the file being saved, kept so SaveFailed can restore it after a failed save.
        /// </summary>
        private BackupFile _backupFile;

        #endregion

        #region Events

        /// <summary>
        /// This event is fired every time that a new view is deemed as current.
        /// </summary>
        public event Action<Page> PageChanged;

        #endregion

        /// <param name="toolDocument"></param>
        /// <param name="settingsView"></param>
        /// <param name="titleFactory"></param>
        /// <param name="serviceProvider"></param>
        public DesignedEditorForm(ToolDocument toolDocument, SettingsView settingsView, SettingsEditorTitleFactory titleFactory, IServiceProvider serviceProvider)
        {
            // InitializeMenusAndToolBars must run before CreatePageView, because CreatePageView
            // uses the history controller and subscribes the page tool strip controller, and
            // DesignMenuItemsVisible sets properties on both page controllers.
            InitializeComponent();
            Icon = Properties.Resources.ToolkitDocIcon;
            _settingsView = settingsView;
            _settingsView.SpecificationChanged += SettingsViewSpecificationChanged;
            _toolDocument = toolDocument;
            _serviceProvider = serviceProvider;
            _titleFactory = titleFactory;
            Text = _titleFactory.Title;
            
            InitializeMenusAndToolBars();
            CreatePageView();

            // The form always starts in run mode, so the design-only menu items are hidden here.
            DesignMenuItemsVisible(false);
            
            WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.DesignedSettingsWindowPosition);
            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
            _userInteraction = new WinFormsUserInteraction(this, ToolKitApplication.ProductName);
        }

        #region Menus / Toolbars

        /// <summary>
        /// Initializes the menu strip and tool strip to handle page navigation.
        /// </summary>
        private void InitializeMenusAndToolBars()
        {
            // The menu strip and tool strip controllers share the same page collection and both
            // navigate through GoToPage.
            _pageMenuStripUI = new PageCollectionUIController(this, _pageMenuStrip)
            {
                IsDesignMode = false
            };

            _pageMenuStripUI.ViewPageRequested += GoToPage;
            _pageMenuStripUI.Pages = _settingsView.Pages;

            _pageToolStripUI = new PageCollectionUIController(this, _pageToolStrip)
            {
                IsDesignMode = false
            };

            _pageToolStripUI.ViewPageRequested += GoToPage;
            _pageToolStripUI.Pages = _settingsView.Pages;

            // The history controller is given the collapsed left panel of the split container,
            // which ShowHistoryPanel and HideHistoryPanel expand and collapse.
            _pageHistoryToolStripUI = new PageHistoryUIController(_splitContainer2.Panel1, _pageHistoryToolStrip);

            _pageHistoryToolStripUI.ViewPageRequested += GoToPage;
            _pageHistoryToolStripUI.ShowHistoryRequested += ShowHistoryPanel;
            _pageHistoryToolStripUI.HideHistoryRequested += HideHistoryPanel;
            _pageHistoryToolStripUI.Pages = _settingsView.Pages;

            // The page menu items are merged into the main menu, so the page menu strip itself
            // stays hidden.
            ToolStripManager.Merge(_pageMenuStrip, _mainMenuStrip);

            // Lays the three strips out in one row under the main menu: the main tool strip at x =
            // 0, the history strip at its right edge, then the page strip after that.
            _mainToolStrip.Location = new Point(0, _mainMenuStrip.Bottom);
            _pageHistoryToolStrip.Location = new Point(_mainToolStrip.Right, _mainMenuStrip.Bottom);
            _pageToolStrip.Location = new Point(_pageHistoryToolStrip.Right, _mainMenuStrip.Bottom);
        }

        /// <summary>
        /// Items shown for a true argument (cut, copy, paste, delete, design tools window) are the
        /// design-mode set; the save, export, properties and load message items get the opposite
        /// value, so exactly one set is visible at a time.
        /// </summary>
        private void DesignMenuItemsVisible(bool visible)
        {
            _exportToolStripMenuItem.Visible = !visible;
            _propertiesToolStripMenuItem.Visible = !visible;
            _fileToolStripSeparator1.Visible = !visible;
            _fileToolStripSeparator2.Visible = !visible;
            _saveToolStripMenuItem.Visible = !visible;
            _saveToolStripButton.Visible = !visible;
            _saveAsToolStripMenuItem.Visible = !visible;
            _cutToolStripButton.Visible = visible;
            _cutToolStripMenuItem.Visible = visible;
            _copyToolStripButton.Visible = visible;
            _copyToolStripMenuItem.Visible = visible;
            _pasteToolStripButton.Visible = visible;
            _pasteToolStripMenuItem.Visible = visible;
            _deleteToolStripMenuItem.Visible = visible;
            _designToolsWindowToolStripMenuItem.Visible = visible;
            _loadMessageToolStripMenuItem.Visible = !visible;

            _pageMenuStripUI.IsDesignMode = visible;
            _pageToolStripUI.IsDesignMode = visible;

            if (visible)
            {
                // In design mode the component ordering menu is merged into the main menu and
                // bound to the designer's selection service, so the ordering commands act on the
                // selected components.
                ToolStripManager.Merge(_componentOrderingMenuStrip, _mainMenuStrip);
                _componentOrderingMenuStripUI = new ComponentOrderingUIController(_componentOrderingMenuStrip, GetService(typeof(ISelectionService)) as ISelectionService);
            }
            else
            {
                // Leaving design mode undoes the merge and disposes the ordering controller; on
                // the first call from the constructor the controller is still null and only the
                // merge revert runs.
                if (_componentOrderingMenuStrip != null)
                {
                    ToolStripManager.RevertMerge(_mainMenuStrip, _componentOrderingMenuStrip);
                }

                if (_componentOrderingMenuStripUI != null)
                {
                    _componentOrderingMenuStripUI.Dispose();
                    _componentOrderingMenuStripUI = null;
                }
            }
        }

        /// <summary>
        /// Each edit command is enabled only when the caller allows it and the current state
        /// permits it: cut and copy need a design-mode selection that excludes the page view, paste
        /// needs designer data on the clipboard.
        /// </summary>
        private void SetEditButtonsEnabled(Boolean enabled)
        {
            _cutToolStripMenuItem.Enabled = enabled && (CanCutCopy);
            _cutToolStripButton.Enabled = enabled && (CanCutCopy);

            _copyToolStripMenuItem.Enabled = enabled && (CanCutCopy);
            _copyToolStripButton.Enabled = enabled && (CanCutCopy);

            _pasteToolStripMenuItem.Enabled = enabled && (CanPaste);
            _pasteToolStripButton.Enabled = enabled && (CanPaste);
        }

        /// <summary>
        /// Delete is included with the file commands, so closing a file disables it too;
        /// GoToDesignMode re-enables it afterwards.
        /// </summary>
        private void SetFileMenuEnable(Boolean enabled)
        {
            _saveToolStripMenuItem.Enabled = enabled;
            _saveToolStripButton.Enabled = enabled;
            _saveAsToolStripMenuItem.Enabled = enabled;
            _deleteToolStripMenuItem.Enabled = enabled;
            SetEditButtonsEnabled(enabled);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the name of the open file.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_settingsFile != null)
                {
                    // May still be null for a file that has not yet been saved to a path.
                    return _settingsFile.FilePath;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the currently associated settings view.
        /// </summary>
        public SettingsView SettingsView
        {
            get { return _settingsView; }
        }

        /// <summary>
        /// Stops the old page view's subscriptions first, because StopListeningToSharingUpdated
        /// unsubscribes whatever _pageView holds; replacing _pageView first would leave the old
        /// ReloadPage handler attached.
        /// </summary>
        private void CreatePageView()
        {
            if (_pageView != null)
            {
                StopListeningToSharingUpdated();
            }

            _pageView = new SettingsPageView(_settingsView);

            _pageHistoryToolStripUI.PageHistory = _pageView.NavigationHistory;
            _pageHistoryToolStripUI.Pages = _settingsView.Pages;
            
            StartListeningToSharingUpdated();
            // The tool document prepares each new page view after it is subscribed to sharing
            // updates.
            _toolDocument.InitializePageView(_pageView);
        }

        /// <summary>
        /// Must be paired with StopListeningToSharingUpdated before _pageView or _pageToolStripUI
        /// are replaced or disposed, since the handlers are bound to those exact instances.
        /// </summary>
        private void StartListeningToSharingUpdated()
        {
            _toolDocument.SharingUpdated += _pageView.ReloadPage;
            _toolDocument.SharingUpdated += _pageToolStripUI.PageSharingUpdated;
        }

        private void StopListeningToSharingUpdated()
        {
            _toolDocument.SharingUpdated -= _pageView.ReloadPage;
            _toolDocument.SharingUpdated -= _pageToolStripUI.PageSharingUpdated;
        }

        ///<summary>Saves the current design.</summary>
        public void SaveDesign()
        {
            _pageView.SaveAll();
        }

        /// <summary>
        /// Saves the page view's state and then clears it; called before the page view is swapped
        /// or disposed so no pending edits are lost.
        /// </summary>
        private void SavePageViewState()
        {
            _pageView.Save();
            _pageView.Clear();
        }

        /// <summary>
        /// Navigate to a specific page.  If the page is null, then the first page is chosen.
        /// </summary>
        /// <param name="page">Page to navigate to.  If null, then default to the first page.</param>
        public void GoToPage(Page page)
        {
            // With a null page the first page of the collection is taken, which is how a mode
            // switch with no current page lands on a page.
            if (page == null)
            {
                PageCollectionEnumerator pageCollectionEnumerator = _settingsView.Pages.GetEnumerator();
                pageCollectionEnumerator.MoveNext();
                page = pageCollectionEnumerator.Current;
            }

            _pageView.GoToPage(page);
            _pageView.Focus();

            // Listeners are told after the page view has navigated and taken focus, and the two
            // page controllers are updated last so their selection matches the page shown.
            if (PageChanged != null)
            {
                PageChanged(page);
            }

            _pageMenuStripUI.SelectedPage = page;
            _pageToolStripUI.SelectedPage = page;
        }

        /// <summary>
        /// Gets the editor page collection.
        /// </summary>
        public PageCollection PageCollection
        {
            get { return _settingsView.Pages; }
        }
        
        /// <summary>
        /// Switches the view to Design mode
        /// </summary>
        /// <param name="hostSurfaceManager"></param>
        public void GoToDesignMode(HostSurfaceManager hostSurfaceManager)
        {
            // Clears the run-mode page view from the workspace before the designer host is added
            // in its place.
            _workspacePanel.Controls.Clear();

            Page page = null;
            if (_pageView != null)
            {
                page = _pageView.CurrentPage;
                SavePageViewState();
                StopListeningToSharingUpdated();
            }
            // Any open file is closed without a Cancel option before the designer is set up; if it
            // changed, the user is asked to save it.
            CloseFile(false);
            _statusStripRangeStatusLabel.Text = string.Empty;

            // The page collection is given the host surface as its service provider, so designer
            // services are available to the pages while designing; GoToRunMode sets it back to
            // null.
            _hostControl = hostSurfaceManager.GetNewHost(typeof(SettingsPageView));
            _settingsView.Pages.ServiceProvider = _hostControl.HostSurface;
            Controls.Add(_hostControl);
            _hostControl.Parent = _workspacePanel;
            _hostControl.Dock = DockStyle.Fill;

            hostSurfaceManager.ActiveDesignSurface = _hostControl.HostSurface;

            // GetService reaches the host surface only because _hostControl was assigned above, so
            // this lookup must stay after it.
            IDesignerHost designerHost = (IDesignerHost)GetService(typeof(IDesignerHost));
            _pageView = designerHost.RootComponent as SettingsPageView;
            _pageView.View = _settingsView;

            _pageHistoryToolStripUI.PageHistory = _pageView.NavigationHistory;
            _pageHistoryToolStripUI.Pages = _settingsView.Pages;
            
            StartListeningToSharingUpdated();
            _toolDocument.InitializePageView(_pageView);

            // Registers the form as the pages service on the surface; GoToRunMode and Dispose
            // remove it again before disposing the host.
            _hostControl.HostSurface.AddService(typeof(IPagesService), this);

            ISelectionService selectionService = (ISelectionService)GetService(typeof(ISelectionService));
            // Every selection change re-evaluates the cut, copy and paste commands.
            selectionService.SelectionChanged += OnSelectionChanged;

            GoToPage(page);

            ShowDesignToolsForm();

            DesignMenuItemsVisible(true);

            // Delete is a menu shortcut only in design mode; GoToRunMode sets it to Keys.None so
            // the key is not taken by the menu while pages are in use.
            _deleteToolStripMenuItem.ShortcutKeys = Keys.Delete;
            _deleteToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Switches the view to the runtime mode
        /// </summary>
        public void GoToRunMode()
        {
            // The designer is torn down only when the form was in design mode; on other calls only
            // a new page view is created.
            Page page = null;
            if (_hostControl != null)
            {
                if (_pageView != null)
                {
                    page = _pageView.CurrentPage;
                    SavePageViewState();
                    StopListeningToSharingUpdated();
                }

                _hostControl.HostSurface.RemoveService(typeof(IPagesService));
                _hostControl.Dispose();
                _hostControl = null;
                _settingsView.Pages.ServiceProvider = null;
                _workspacePanel.Controls.Clear();
            }

            // A fresh page view is created every time, subscribed to sharing updates and shown on
            // the page that was current in the designer, or the first page if there was none.
            CreatePageView();

            _workspacePanel.Controls.Add(_pageView);

            GoToPage(page);

            _pageView.Show();

            DesignMenuItemsVisible(false);
            
            _deleteToolStripMenuItem.ShortcutKeys = Keys.None;
        }

        /// <summary>
        /// Requires _settingsFile to be set. The notes text is loaded before TextChanged is
        /// subscribed so loading it does not write back into the file.
        /// </summary>
        private void OpenFile()
        {
            Text = _titleFactory.Title;
            _notesTextBox.Text = _settingsFile.Notes;
            _notesTextBox.TextChanged += _notesTextBox_TextChanged;

            SetFileMenuEnable(true);

            _createPartialToolStripMenuItem.Visible = _settingsFile.PartialSettingsCreationAllowed;
            _notesTextBox.Enabled = true;
            _exportToolStripMenuItem.Enabled = true;
            _propertiesToolStripMenuItem.Enabled = true;

            // Reloads the current page and tells the page view that the file's parameters are
            // available.
            _pageView.GoToPage(_pageView.CurrentPage);
            _pageView.NotifyParametersAvailable(_settingsFile);
        }

        /// <summary>
        /// Opens the specified settings file
        /// </summary>
        public void OpenFile(SettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
            OpenFile();
        }

        /// <summary>
        /// Closes the current file.
        /// </summary>
        public void CloseFile()
        {
            CloseFile(false);
        }

        /// <summary>
        /// Closes the current file.
        /// </summary>
        /// <param name="allowCancel">If true, then when the user is asked whether to save changes, 
        /// Cancel can be selected (and our current file remains)</param>
        private bool CloseFile(bool allowCancel)
        {
            // With no file open there is nothing to save, so closing always succeeds.
            if (_settingsFile == null)
            {
                return true;
            }

            // If the file changed, let the user save it first
            if (CheckForChanges_SaveAndContinue(allowCancel))
            {
                Cursor = Cursors.WaitCursor;
                try
                {
                    // TextChanged is removed before the notes box is emptied, so the empty text is
                    // not written into the file being closed.
                    _notesTextBox.TextChanged -= _notesTextBox_TextChanged;
                    _notesTextBox.Text = string.Empty;
                    _pageView.NotifyParametersUnavailable(_settingsFile);
                    _settingsFile = null;
                    SetFileMenuEnable(false);
                    _notesTextBox.Enabled = false;
                    _exportToolStripMenuItem.Enabled = false;
                    _propertiesToolStripMenuItem.Enabled = false;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the file has been changed.  If so: Asks whether use wants to save. If yes, saves it.
        /// </summary>
        /// <param name="allowCancel">If false, do not allow the user to press Cancel while asking the question.</param>
        /// <returns>True if the file was not changed or was saved or if the user answered "No" to 
        /// the question about saving.  False if the file was changed and the ser said Cancel.</returns>
        private bool CheckForChanges_SaveAndContinue(bool allowCancel)
        {
            // An unchanged file needs no prompt and is treated as closed.
            if (!_settingsFile.HasChanged)
            {
                return true;
            }

            UserSelection userSelection;
            // When Cancel is not allowed the question is repeated until the user answers Yes or
            // No.
            do
            {
                userSelection = _userInteraction.AskUserYesNoCancel(
                     Application.ProductName,
                     "Do you want to save changes to the settings file?");
            } while (!allowCancel && userSelection == UserSelection.Cancel);
      
            if (userSelection == UserSelection.Cancel)
            {
                return false;
            }

            // A No answer discards the changes; a Yes answer only counts as success when the save
            // does not come back as Cancel, for example after a read-only warning, a failed save
            // or a cancelled Save As dialog.
            if ((userSelection == UserSelection.Yes) && SaveFile(_settingsFile.FilePath) == DialogResult.Cancel)
            {
                // Cancel was pressed
                return false;
            }
            return true;
        }

        /// <summary>
        /// The design tools form service comes from the application singleton, not from this form's
        /// GetService.
        /// </summary>
        private IDesignToolsFormService GetDesignToolsFormService()
        {
            IDesignToolsFormService designToolsFormService = (IDesignToolsFormService)ToolKitApplication.Singleton.GetService(typeof(IDesignToolsFormService));
            return designToolsFormService;
        }

        //when selection changes, update cut/paste/copy buttons.
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            SetEditButtonsEnabled(true);
        }

        #endregion

        #region IServiceProvider Members
        
        /// <summary>
        /// Gets the service.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // Resolution order: this form for its own two services, the outer provider for
            // licensing and data logging, the form's user interaction object, then the designer
            // surface in design mode; any other request returns null in run mode.
            if (serviceType == typeof(IWriteConstraintChangeService) || serviceType == typeof(IPagesService))
            {
                return this;
            }

            if (serviceType == typeof(ILicenseProvider) || serviceType == typeof(DataLogProvider))
            {
                return _serviceProvider.GetService(serviceType);
            }

            if (serviceType == typeof(IUserInteraction))
            {
                return _userInteraction;
            }

            if (_hostControl != null)
            {
                return _hostControl.HostSurface.GetService(serviceType);
            }
            return null;
        }

        #endregion

        #region IWriteConstraintChangeService members
        /// <summary>
        /// Execute this function to update the status bar whenever a write value related to writable settings has changed
        /// </summary>
        /// <param name="displayableWriteConstraint"></param>
        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            // Called by the pages with a displayable text; GoToDesignMode clears the same label.
            _statusStripRangeStatusLabel.Text = displayableWriteConstraint;
        }
        #endregion

        #region UI event handlers

        /// <summary>
        /// Shows the design tools form.
        /// </summary>
        /// <returns>Returns the design tools form.</returns>
        private DesignToolsForm ShowDesignToolsForm()
        {
            // A missing or disposed design tools form is replaced by a new one, and this form's
            // selection service is added to its controller each time it is shown.
            IDesignToolsFormService designToolsFormService = GetDesignToolsFormService();
            DesignToolsForm designToolsForm = designToolsFormService.GetDesignToolsForm();
            if (designToolsForm == null || designToolsForm.IsDisposed)
            {
                designToolsForm = designToolsFormService.CreateDesignToolsForm();
            }
            
            designToolsFormService.GetDesignToolsFormController().AddSelectionService((ISelectionService)GetService(typeof(ISelectionService)));

            designToolsForm.Show();
            designToolsForm.Activate();

            return designToolsForm;
        }
        
        /// <summary>
        /// Restores the last width saved by SplitContainer2_SplitterMoved when one exists, and
        /// re-adds the vertical separator if it is no longer in the right panel.
        /// </summary>
        private void ShowHistoryPanel()
        {
            _splitContainer2.Panel1Collapsed = false;
            if (!_splitContainer2.Panel2.Controls.Contains(_separator2))
            {
                _splitContainer2.Panel2.Controls.Add(_separator2);
            }
            _separator2.Visible = true;
            if (ApplicationProperties.Singleton.NavigationHistoryPanelWidth != null)
            {
                _splitContainer2.SplitterDistance = ApplicationProperties.Singleton.NavigationHistoryPanelWidth.Value;
            }
        }

        private void HideHistoryPanel()
        {
            _splitContainer2.Panel1Collapsed = true;
            _separator2.Visible = false;
        }

        /// <summary>
        /// Returns true and warns only when the file exists and carries the read-only attribute; a
        /// path that does not exist yet returns false.
        /// </summary>
        private bool WarnReadOnlyFile(string filePath)
        {
            if (File.Exists(filePath) && (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                _userInteraction.WarnUser(Application.ProductName, "Cannot save the file '" + Path.GetFileName(filePath) +
                    "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null path goes through Save As, which asks for a path and calls back into this method
        /// with it.
        /// </summary>
        private DialogResult SaveFile(string filePath)
        {
            if (filePath == null)
            {
                return SaveFileAs();
            }

            if (WarnReadOnlyFile(filePath))
            {
                return DialogResult.Cancel;   // File is Read-only.  Warned user already.
            }

            // The existing file is backed up before saving so SaveFailed can put it back.
            _backupFile = new BackupFile(filePath);
            _backupFile.Backup();

            try
            {
                _settingsFile.FilePath = filePath;
                // The form is passed as the ISynchronizeInvoke target for the completion
                // callbacks, which set _saveResult; an exception thrown here takes the same
                // failure path as a reported failure.
                _settingsFile.Save(SaveFinished, SaveFailed, (ISynchronizeInvoke)this);
            }
            catch (Exception e)
            {
                SaveFailed(e.Message);
            }

            // Returns the result set by SaveFinished or SaveFailed.
            return _saveResult;
        }

        private void SaveFinished()
        {
            _saveResult = DialogResult.OK;
        }

        /// <summary>
        /// Reports the error, marks the save as cancelled so callers stop, and restores the backup.
        /// </summary>
        private void SaveFailed(string failure)
        {
            _userInteraction.DisplayError(Application.ProductName, "Cannot save the file '" + Path.GetFileName(_settingsFile.FilePath) + "': \n\n" + failure);
            _saveResult = DialogResult.Cancel;

            RestoreBackupFile();
        }

        /// <summary>
        /// An IO error while restoring is shown as a message instead of being thrown from the
        /// failure path.
        /// </summary>
        private void RestoreBackupFile()
        {
            try
            {
                _backupFile.Restore();
            }
            catch (IOException ioException)
            {
                MessageBox.Show(this, ioException.Message, ToolKitApplication.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The dialog starts at the current file path when there is one, otherwise in the
        /// configured settings directory.
        /// </summary>
        private DialogResult SaveFileAs()
        {
            if (_settingsFile.FilePath != null)
            {
                _saveFileDialog.FileName = _settingsFile.FilePath;
            }
            else
            {
                _saveFileDialog.InitialDirectory = ApplicationProperties.Singleton.SettingsFileDirectory;
            }

            // The result is OK only when the user chose a file and the save that followed did not
            // return Cancel; the caption is refreshed in both cases once a file was chosen.
            DialogResult res = _saveFileDialog.ShowDialog(this);
            if (res == DialogResult.OK)
            {
                _settingsFile.FilePath = _saveFileDialog.FileName;
                DialogResult saveResult = SaveFile(_saveFileDialog.FileName);
                if (saveResult == DialogResult.Cancel)
                {
                    res = DialogResult.Cancel;
                }
                Text = _titleFactory.Title;
            }
            return res;
        }

        #endregion

        #region Toolstrip edit button actions

        /// <summary>
        /// False in run mode. In design mode at least one component must be selected and the page
        /// view, the designer's root component, must not be among them.
        /// </summary>
        private bool CanCutCopy
        {
            get
            {
                if (_hostControl == null)
                {
                    return false;
                }

                ISelectionService selectionService = _hostControl.DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
                if (selectionService == null)
                {
                    return false;
                }
                return selectionService.GetSelectedComponents().Count > 0 && !selectionService.GetComponentSelected(_pageView);
            }
        }

        /// <summary>
        /// Paste is possible only when the clipboard holds the designer's component data format;
        /// this check does not depend on the mode.
        /// </summary>
        private bool CanPaste
        {
            get
            {
                IDataObject dataObj = Clipboard.GetDataObject();
                return dataObj != null && dataObj.GetDataPresent("CF_DESIGNERCOMPONENTS_V2");
            }
        }

        /// <summary>
        /// After a failed cut, copy or paste the clipboard is replaced by an empty object and the
        /// selection is cleared before the user is told.
        /// </summary>
        private void HandleCutCopyPasteException()
        {
            ISelectionService selectionService = _hostControl.DesignerHost.GetService(typeof(ISelectionService)) as ISelectionService;
            if (selectionService == null)
            {
                return;
            }

            // clean out the OLE Clipboard
            Clipboard.SetDataObject(new object());

            // clear selections
            selectionService.SetSelectedComponents(null);

            // notify user
            _userInteraction.DisplayError(Application.ProductName, "Unable to perform the operation.");
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called when the form is closing.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing is refused while the form cannot take focus; the save prompt below still
            // runs and can also refuse it.
            if (!CanFocus)
            {
                e.Cancel = true;
            }

            // Closing with Cancel allowed lets the user keep the form open from the save prompt.
            if (!CloseFile(true))
            {
                e.Cancel = true;
            }

            // When closing goes ahead in design mode, the design tools form is detached from this
            // form's owned forms and the main tool form is activated.
            if (!e.Cancel && _hostControl != null)
            {
                IDesignToolsFormService designToolsFormService = GetDesignToolsFormService();
                if (designToolsFormService.GetDesignToolsForm() != null)
                {
                    RemoveOwnedForm(designToolsFormService.GetDesignToolsForm());
                }

                var toolDesignViewController = ToolKitApplication.Singleton.GetService(typeof(ToolDesignViewController)) as ToolDesignViewController;

                if (toolDesignViewController != null)
                {
                    toolDesignViewController.ActivateMainForm();
                }
            }

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Called after the form is activated
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            // In design mode the designer's UI service is pointed at this form's user interaction
            // and window, and the design tools form is shown and bound to this settings view.
            base.OnActivated(e);
            if (_hostControl != null)
            {
                var uiService = GetService(typeof(IUIService)) as UIService;

                if (uiService != null)
                {
                    uiService.UserInteraction = _userInteraction;
                    uiService.OwnerWindow = this;
                }

                var designToolsForm = GetDesignToolsFormService().GetDesignToolsForm();

                if (designToolsForm != null)
                {
                    designToolsForm.Show();
                    GetDesignToolsFormService().GetDesignToolsFormController().View = _settingsView;
                }
            }

            SetEditButtonsEnabled(true);
        }

        #endregion

        #region Form Events

        /// <summary>
        /// Subscribed only while a file is open, so _settingsFile is set whenever this runs.
        /// </summary>
        private void _notesTextBox_TextChanged(object sender, EventArgs e)
        {
            _settingsFile.Notes = _notesTextBox.Text;
        }

        /// <summary>
        /// Does nothing with no file open; a file without a path goes through Save As inside
        /// SaveFile.
        /// </summary>
        private void _saveButton_Click(object sender, EventArgs e)
        {
            if (_settingsFile != null)
            {
                SaveFile(_settingsFile.FilePath);
            }
        }

        private void _saveAsButton_Click(object sender, EventArgs e)
        {
            SaveFileAs();
        }

        private void PropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var editFilePropertiesVM = new SettingsFilePropertiesViewModel(new SettingsFilePropertiesView(), this, _settingsFile);
            editFilePropertiesVM.ShowDialog();
        }

        /// <summary>
        /// The exporter calls back into Export with the file and the chosen formatter.
        /// </summary>
        private void ExportButton_Click(object sender, EventArgs e)
        {
            var settingsExporter = new SettingsExporter(new WinFormsUserInteraction(this, ToolKitApplication.ProductName));
            settingsExporter.Export(this, _settingsFile, Export);
        }

        /// <summary>
        /// Writes the file header, then the settings view's content, then closes the formatter.
        /// </summary>
        private void Export(SettingsFile settingsFile, IExportFormatter formatter)
        {
            settingsFile.ExportHeader(formatter, string.Empty);

            _settingsView.Export(settingsFile, formatter);
            formatter.Close();
        }

        private void _exitButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Delete, like cut, copy and paste, is routed to the designer's standard command and does
        /// nothing in run mode.
        /// </summary>
        private void _deleteButton_Click(object sender, EventArgs e)
        {
            if (_hostControl == null)
            {
                return;
            }

            _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Delete);
        }

        private void _cutButton_Click(object sender, EventArgs e)
        {
            if (_hostControl == null)
            {
                return;
            }
            try
            {
                if (CanCutCopy)
                {
                    _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Cut);

                    // After a cut the clipboard may hold designer data, so paste is re-evaluated.
                    _pasteToolStripMenuItem.Enabled = (CanPaste);
                    _pasteToolStripButton.Enabled = (CanPaste);
                }
            }
            catch (Exception)
            {
                HandleCutCopyPasteException();
            }
        }

        private void _copyButton_Click(object sender, EventArgs e)
        {
            if (_hostControl == null)
            {
                return;
            }
            try
            {
                if (CanCutCopy)
                {
                    _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Copy);

                    // Same paste refresh as after a cut.
                    _pasteToolStripMenuItem.Enabled = (CanPaste);
                    _pasteToolStripButton.Enabled = (CanPaste);
                }
            }
            catch (Exception)
            {
                HandleCutCopyPasteException();
            }
        }

        private void _pasteButton_Click(object sender, EventArgs e)
        {
            if (_hostControl == null)
            {
                return;
            }
            try
            {
                if (CanPaste)
                {
                    _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Paste);
                }
            }
            catch (Exception)
            {
                HandleCutCopyPasteException();
            }
        }

        private void _designToolsButton_Click(object sender, EventArgs e)
        {
            ShowDesignToolsForm();
        }

        private void _helpContentsButton_Click(object sender, EventArgs e)
        {
            // Opens the contents of a help file named after the product in the executable's
            // directory.
            Help.ShowHelp(this, Path.GetDirectoryName(Application.ExecutablePath) + "\\" + Application.ProductName + ".chm", HelpNavigator.TableOfContents);
        }

        public System.Windows.Forms.IWin32Window GetParentWindow()
        {
            return this;
        }

        /// <summary>
        /// Keeps the Save dialog open when the chosen file is read-only so another name can be
        /// picked.
        /// </summary>
        private void _saveFileDialog_FileOk(object sender, CancelEventArgs e)
        {
            e.Cancel = WarnReadOnlyFile(_saveFileDialog.FileName);
        }

        private void _statusStripStatusLabel_TextChanged(object sender, EventArgs e)
        {
            // Toggling AutoSize makes the label size itself to its new text and then keeps that
            // width fixed, with a floor of 200 pixels.
            _statusStripStatusLabel.AutoSize = true;
            _statusStripStatusLabel.AutoSize = false;

            if (_statusStripStatusLabel.Width < 200)
            {
                _statusStripStatusLabel.Width = 200;
            }
        }

        /// <summary>
        /// Both strips validate the focused control before the command runs, so pending edits are
        /// committed first.
        /// </summary>
        private void MenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Validate();
        }

        private void ToolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// When the specification changes, the page view's state is saved and cleared, it is
        /// rebound to the view, and the same page is reloaded.
        /// </summary>
        private void SettingsViewSpecificationChanged(SettingsView sender)
        {
            Text = _titleFactory.Title;
            Page currentPage = _pageView.CurrentPage;
            _pageView.Save();
            _pageView.Clear();
            _pageView.View = _settingsView;
            _pageView.LoadPage(currentPage);
        }

        /// <summary>
        /// Each click builds a new search window and view model; SearchPages connects the pages of
        /// this form and the current file to that view model.
        /// </summary>
        private void SearchToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            _searchView = new SearchView();

            _searchView.Closed += SearchClosed;

            var viewModel = new SearchViewModel(searchOnPages: true);
            new SearchPages(this, viewModel, _settingsFile);

            _searchView.DataContext = viewModel;
            _searchView.Show();
        }

        /// <summary>
        /// Clearing the field here stops Dispose from closing a search window that is already
        /// closed.
        /// </summary>
        private void SearchClosed(object sender, System.EventArgs e)
        {
            _searchView = null;
        }

        private void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
        {
            if (_toolDocument == null)
            {
                return;
            }

            _pageView.ReloadPage();
        }

        /// <summary>
        /// Every key is passed to the page tool strip first and then handled as usual; the tool
        /// strip cannot consume it here.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            _pageToolStrip.ProcessKeys(keyData);
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void CreatePartialToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var settingsManagerService = (SettingsManagerService)ToolKitApplication.Singleton.GetService(typeof(SettingsManagerService));

            // Creates partial settings from the current file, with no parent file.
            settingsManagerService.CreatePartialSettings(parentSettingsFile: null, childSettingsFile: _settingsFile);
        }

        private void LoadMessageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var editFilePropertiesViewModel = new EditPartialSettingsFileLoadMessagePropertiesViewModel(new EditPartialSettingsFileLoadMessagePropertiesView(), this, _settingsFile);
            editFilePropertiesViewModel.ShowDialog();
        }

        /// <summary>
        /// Saves the history panel width so ShowHistoryPanel can restore it next time.
        /// </summary>
        private void SplitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
        {
            ApplicationProperties.Singleton.NavigationHistoryPanelWidth = _splitContainer2.SplitterDistance;
        }

        #endregion
    }
}
