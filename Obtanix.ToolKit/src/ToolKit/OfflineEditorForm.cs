using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.Generalized.ProductUseRegistry;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Metadata;
using Obtanix.ToolKit.MetadataIce;
using Obtanix.ToolKit.Metadata.Binary;
using Obtanix.ToolKit.Settings;
using Obtanix.Settings;
using Obtanix.SettingsConversionUtility;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Comparison;
using Obtanix.ToolKit.Search;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Offline Editor form
    /// </summary>
    public class OfflineEditorForm : Form, IServiceProvider, IWriteConstraintChangeService, IWin32WindowService, IPagesService
    {
        public event Action<Page> PageChanged;
        private bool isFirstActivation_ = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pages">the collection of pages to appear in the toolbar</param>
        /// <param name="initialPage">the starting page to display</param>
        /// <param name="caption">caption</param>
        /// <param name="parameterDocument">the parameter document attached to the live machine</param>
        /// <param name="executeShutdownAndReset">Execute Shutdown and Reset</param>
        /// <param name="executeSaveValues">Execute Save Values</param>
        public OfflineEditorForm(
            PageCollection pages,
            Page initialPage,
            LocalizedString caption,
            IParameterDocument parameterDocument, 
            bool executeShutdownAndReset,
            bool executeSaveValues)
        {
            // The designer layout must exist before the fields below touch its controls; the
            // toolbar is set up before the page view because GoToPage writes the selected page to
            // pageToolStripUI_.
            InitializeComponent();
            this.Icon = Resources.ToolkitDocIcon;
            this.Text = caption.ToString();
            this.pages_ = pages;
            this.parameterDocument_ = parameterDocument;
            this.executeShutdownAndReset_ = executeShutdownAndReset;
            this.executeSaveValues_ = executeSaveValues;
            // Listeners are attached here, so parameterDocument_ and its Session must be non-null
            // on entry.
            InitializeSessionListeners();
            InitializeToolBar();
            InitializePageView(initialPage);
            WindowPositioner.Singleton.SetWindowPosition(this, ApplicationProperties.DesignedSettingsWindowPosition);
            
        }

        /// <summary>
        /// Clean up
        /// </summary>
        /// <param name="disposing">true if disposing</param>
        protected override void Dispose(bool disposing)
        {
            // Dispose can run more than once; the IsDisposed check stops the handlers from being
            // removed and the members released a second time.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }

                    if (searchView_ != null)
                    {
                        searchView_.Close();
                        searchView_ = null;
                    }

                    if (pageView_ != null)
                    {
                        pageView_.Dispose();
                        pageView_ = null;
                    }

                    if (pageToolStripUI_ != null)
                    {
                        pageToolStripUI_.ViewPageRequested -= GoToPage;
                        pageToolStripUI_.Dispose();
                        pageToolStripUI_ = null;
                    }

                    // settingsFile_ is not disposed here, only unhooked, so the file no longer
                    // keeps this form alive through its Changed event.
                    if (settingsFile_ != null)
                    {
                        settingsFile_.Changed -= SettingsFileChanged;
                        settingsFile_ = null;
                    }

                    if (saveSettingsProcedure_ != null)
                    {
                        saveSettingsProcedure_.Dispose();
                        saveSettingsProcedure_ = null;
                    }

                    // parameterDocument_ is dereferenced without a null check, so the document
                    // itself must still be set when the form is disposed.
                    if ( parameterDocument_.Session != null)
                    {
                        parameterDocument_.Session.Reconnecting -= SessionReconnecting;
                        parameterDocument_.Session.Connected -= SessionConnected;
                    }
                }
                
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize this components
        /// </summary>
        void InitializeComponent()
        {
            this._statusStrip = new System.Windows.Forms.StatusStrip();
            this._statusStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._statusStripStatusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this._statusStripRangeStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this._workspacePanel = new Obtanix.ToolKit.WorkspacePanel();
            this._panel1 = new System.Windows.Forms.Panel();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._applyButton = new System.Windows.Forms.Button();
            this._separator1 = new Obtanix.ToolKit.Tool.Separator();
            this._pageToolStrip = new Obtanix.ToolKit.PageToolStrip();
            this._statusStrip.SuspendLayout();
            this._toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this._toolStripContainer1.ContentPanel.SuspendLayout();
            this._toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this._toolStripContainer1.SuspendLayout();
            this._panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _statusStrip
            // 
            this._statusStrip.Dock = System.Windows.Forms.DockStyle.None;
            this._statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._statusStripStatusLabel,
            this._statusStripStatusProgressBar,
            this._statusStripRangeStatusLabel});
            this._statusStrip.Location = new System.Drawing.Point(0, 0);
            this._statusStrip.Name = "_statusStrip";
            this._statusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this._statusStrip.Size = new System.Drawing.Size(712, 22);
            this._statusStrip.TabIndex = 2;
            // 
            // _statusStripStatusLabel
            // 
            this._statusStripStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this._statusStripStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this._statusStripStatusLabel.Name = "_statusStripStatusLabel";
            this._statusStripStatusLabel.Size = new System.Drawing.Size(348, 17);
            this._statusStripStatusLabel.Spring = true;
            this._statusStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _statusStripStatusProgressBar
            // 
            this._statusStripStatusProgressBar.AutoSize = false;
            this._statusStripStatusProgressBar.Name = "_statusStripStatusProgressBar";
            this._statusStripStatusProgressBar.Size = new System.Drawing.Size(250, 16);
            this._statusStripStatusProgressBar.Step = 1;
            this._statusStripStatusProgressBar.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._statusStripStatusProgressBar.Visible = false;
            this._statusStripStatusProgressBar.TextChanged += new System.EventHandler(this._statusStripStatusLabel_TextChanged);
            // 
            // _statusStripRangeStatusLabel
            // 
            this._statusStripRangeStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this._statusStripRangeStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this._statusStripRangeStatusLabel.Name = "_statusStripRangeStatusLabel";
            this._statusStripRangeStatusLabel.Size = new System.Drawing.Size(348, 17);
            this._statusStripRangeStatusLabel.Spring = true;
            this._statusStripRangeStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _toolStripContainer1
            // 
            // 
            // _toolStripContainer1.BottomToolStripPanel
            // 
            this._toolStripContainer1.BottomToolStripPanel.Controls.Add(this._statusStrip);
            // 
            // _toolStripContainer1.ContentPanel
            // 
            this._toolStripContainer1.ContentPanel.Controls.Add(this._workspacePanel);
            this._toolStripContainer1.ContentPanel.Controls.Add(this._panel1);
            this._toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(712, 490);
            this._toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._toolStripContainer1.LeftToolStripPanelVisible = false;
            this._toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this._toolStripContainer1.Name = "_toolStripContainer1";
            this._toolStripContainer1.RightToolStripPanelVisible = false;
            this._toolStripContainer1.Size = new System.Drawing.Size(712, 537);
            this._toolStripContainer1.TabIndex = 10;
            this._toolStripContainer1.Text = "toolStripContainer1";
            // 
            // _toolStripContainer1.TopToolStripPanel
            // 
            this._toolStripContainer1.TopToolStripPanel.Controls.Add(this._pageToolStrip);
            // 
            // _workspacePanel
            // 
            this._workspacePanel.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this._workspacePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._workspacePanel.Location = new System.Drawing.Point(0, 0);
            this._workspacePanel.Name = "_workspacePanel";
            this._workspacePanel.Size = new System.Drawing.Size(712, 445);
            this._workspacePanel.TabIndex = 8;
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._okButton);
            this._panel1.Controls.Add(this._cancelButton);
            this._panel1.Controls.Add(this._applyButton);
            this._panel1.Controls.Add(this._separator1);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 445);
            this._panel1.Name = "_panel1";
            this._panel1.Size = new System.Drawing.Size(712, 45);
            this._panel1.TabIndex = 9;
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(463, 14);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 3;
            this._okButton.Text = "&OK";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(544, 14);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 2;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // _applyButton
            // 
            this._applyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._applyButton.Enabled = false;
            this._applyButton.Location = new System.Drawing.Point(625, 14);
            this._applyButton.Name = "_applyButton";
            this._applyButton.Size = new System.Drawing.Size(75, 23);
            this._applyButton.TabIndex = 1;
            this._applyButton.Text = "&Apply";
            this._applyButton.UseVisualStyleBackColor = true;
            this._applyButton.Click += new System.EventHandler(this.ApplyButtonClick);
            // 
            // _separator1
            // 
            this._separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this._separator1.Location = new System.Drawing.Point(3, 3);
            this._separator1.Name = "_separator1";
            this._separator1.Size = new System.Drawing.Size(706, 5);
            this._separator1.TabIndex = 0;
            this._separator1.TabStop = false;
            // 
            // _pageToolStrip
            // 
            this._pageToolStrip.ClickThrough = true;
            this._pageToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this._pageToolStrip.Location = new System.Drawing.Point(3, 0);
            this._pageToolStrip.Name = "_pageToolStrip";
            this._pageToolStrip.SelectedPage = new System.Guid("00000000-0000-0000-0000-000000000000");
            this._pageToolStrip.Size = new System.Drawing.Size(429, 25);
            this._pageToolStrip.TabIndex = 9;
            this._pageToolStrip.Text = "toolStrip2";
            // 
            // OfflineEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(712, 537);
            this.ControlBox = false;
            this.Controls.Add(this._toolStripContainer1);
            this.KeyPreview = true;
            this.Name = "OfflineEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Settings Editor";
            this._statusStrip.ResumeLayout(false);
            this._statusStrip.PerformLayout();
            this._toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this._toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this._toolStripContainer1.ContentPanel.ResumeLayout(false);
            this._toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this._toolStripContainer1.TopToolStripPanel.PerformLayout();
            this._toolStripContainer1.ResumeLayout(false);
            this._toolStripContainer1.PerformLayout();
            this._panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Go to initial page
        /// </summary>
        private void InitializePageView(Page initialPage)
        {
            // The view is created and added to the workspace before GoToPage, which calls
            // pageView_.GoToPage and Focus on it.
            pageView_ = new SettingsPageView();
            _workspacePanel.Controls.Add(pageView_);

            GoToPage(initialPage);
            pageView_.Show();
        }

        /// <summary>
        /// Initialize page tool strip
        /// <para />This method must be called before navigating to the initial page at
        /// <see cref="InitializePageView"/>.
        /// </summary>
        private void InitializeToolBar()
        {
            // With a single page the toolbar is hidden, but it is still wired so GoToPage can set
            // its selection.
            _pageToolStrip.Visible = pages_.PageCount > 1;

            pageToolStripUI_ = new PageCollectionUIController(this, _pageToolStrip);
            pageToolStripUI_.IsDesignMode = false;
            pageToolStripUI_.ViewPageRequested += GoToPage;
            // Pages is assigned last, after ViewPageRequested is hooked, so a request raised while
            // the pages load still reaches GoToPage.
            pageToolStripUI_.Pages = pages_;
        }

        /// <summary>
        /// Initialize the listeners for the session changed event: SessionReconnecting, SessionConnected
        /// SessionReconnecting: diables the _okButton and _applyButton 
        /// SessionConnected:  set _okButton and _applyButton based on the settingsFile state
        /// </summary>
        private void InitializeSessionListeners()
        {
            parameterDocument_.Session.Reconnecting += SessionReconnecting;
            parameterDocument_.Session.Connected += SessionConnected;

        }

        /// <summary>
        /// Handle the Connected Event 
        /// </summary>
        /// <param name="session">ISession</param>
        void SessionConnected(ISession session, bool isReconnecting)
        {
            //If connected and we have parameter changes enable the buttons
            _okButton.Enabled = settingsFile_ != null && settingsFile_.HasChanged;
            // Both buttons follow the same rule: enabled only when a file has been read and edited
            // since the last read or write.
            _applyButton.Enabled = settingsFile_ != null && settingsFile_.HasChanged;
            
        }

        /// <summary>
        /// Handle the Reconnecting
        /// disable the _okButton and _applyButton.  
        /// </summary>
        /// <param name="obj">ISession</param>
        private void SessionReconnecting(ISession obj)
        {
            // Writing during a reconnect is blocked; SessionConnected enables the buttons again
            // once there are changes.
            _okButton.Enabled = false;
            _applyButton.Enabled = false;  
        }

        /// <summary>
        /// Called the first time we get the form is activated here
        /// to allow the form shows up and looks good first before
        /// it attempts to read the settings from the device.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Reading is deferred to the first activation so the window is drawn before the device
            // read starts; the flag keeps later activations from reading again.
            if (isFirstActivation_)
            {
                isFirstActivation_ = false;
                ReadSettings();
            }
        }

        /// <summary>
        /// Go to the designated settings page
        /// 
        /// Note: if page is null, the first page of the collection is shown.
        /// </summary>
        /// <param name="page">the page to view</param>
        public void GoToPage(Page page)
        {
            // A null page falls back to the first page of the collection; with an empty collection
            // MoveNext is false and Current is what the enumerator gives with no element.
            if (page == null)
            {
                PageCollectionEnumerator enu = pages_.GetEnumerator();
                enu.MoveNext();
                page = enu.Current;
            }

            pageView_.GoToPage(page);
            pageView_.Focus();

            // PageChanged is raised after the view has moved, so subscribers see the new page
            // already shown.
            if (PageChanged != null)
            {
                PageChanged(page);
            }

            pageToolStripUI_.SelectedPage = page;
        }

        /// <summary>
        /// Gets the PageCollection.
        /// </summary>
        /// <value>The PageCollection.</value>
        public PageCollection PageCollection
        {
            get { return pages_; }
        }

        /// <summary>
        /// Return services to support IPageService and IWriteConstraintChangeService
        /// </summary>
        /// <param name="serviceType">the service type</param>
        /// <returns>the service object or null</returns>
        public object GetService(Type serviceType)
        {
            // Only the write-constraint and pages services are supplied; any other type yields
            // null, including IWin32WindowService although this class implements it.
            if (serviceType == typeof(IWriteConstraintChangeService))
            {
                return this;
            }
            else if (serviceType == typeof(IPagesService))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Display the text that represents the current write range
        /// associated with the currently selected page
        /// </summary>
        /// <param name="displayableWriteConstraint">the displayable write mode</param>
        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            _statusStripRangeStatusLabel.Text = displayableWriteConstraint;
        }

        /// <summary>
        /// Handle FormClosing event by waiting until the page has
        /// commited changes
        /// </summary>
        /// <param name="e">the event arguments</param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // CanFocus is false while the form is disabled, for example behind a modal dialog, so
            // closing is refused rather than leaving a page half-committed.
            if (!CanFocus)
            {
                // page has not validated, so cancel close until we can validate
                e.Cancel = true;
            }

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Gets the window that owns the Off Line Editor window.
        /// </summary>
        /// <returns>window owning the Off Line Editor window</returns>
        public System.Windows.Forms.IWin32Window GetParentWindow()
        {
            return this;
        }

        /// <summary>
        /// Turning AutoSize on and back off sizes the label to its new text once, then fixes that
        /// width; widths under 200 are raised to 200 so short messages do not make the label jump.
        /// </summary>
        private void _statusStripStatusLabel_TextChanged(object sender, EventArgs e)
        {
            // if the text fits on the label without shrinking, size the label to fit the text
            // otherwise set the label width to a fixed value
            _statusStripStatusLabel.AutoSize = true;
            _statusStripStatusLabel.AutoSize = false;

            if (_statusStripStatusLabel.Width < 200)
            {
                _statusStripStatusLabel.Width = 200;
            }
        }

        /// <summary>
        /// Forces the active cell or field to lose focus and commit any pending changes
        /// </summary>
        private void ToolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // make sure any changes are committed
            Validate();
        }

        /// <summary>
        /// ShowSearchView 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            // Each call opens a new window and replaces the stored reference; SearchClosed clears
            // it when the window closes.
            searchView_ = new SearchView();
            searchView_.Closed += SearchClosed;
            // SearchPages is given the form, the view model and the current settings file;
            // settingsFile_ is null before the first read.
            var searchViewModel = new SearchViewModel(true);
            // ReSharper disable ObjectCreationAsStatement
            // This object must be created, but it has no need to be referenced
            new SearchPages(this, searchViewModel, settingsFile_);
            // ReSharper restore ObjectCreationAsStatement
            searchView_.DataContext = searchViewModel;
            searchView_.Show();
        }

        /// <summary>
        /// Set SearchView to null when closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SearchClosed(object sender, EventArgs e)
        {
           searchView_ = null;
        }

        /// <summary>
        /// Handle the Key.  
        /// </summary>
        /// <param name="msg"> The Message</param>
        /// <param name="keyData">The keyData</param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Used to bind the Page key cycling page navigation to the form
            _pageToolStrip.ProcessKeys(keyData);

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Read the settings from the device
        /// </summary>
        private void ReadSettings()
        {
            // The read runs as a save procedure into an in-memory file with an empty name; the
            // procedure is kept so Cancel can stop it.
            settingsFile_ = new SettingsFile(String.Empty);

            saveSettingsProcedure_ = new SaveSettingsProcedure(
                parameterDocument_, settingsFile_, false, true,
                SaveSettingsFinished, SaveSettingsFailed);

            // Handlers are attached before Start so no early progress or group request is missed.
            saveSettingsProcedure_.ReadyForGroups += ReadyForGroups;
            saveSettingsProcedure_.ReadyForNotes += ReadyForNotes;
            saveSettingsProcedure_.SaveStarted += SaveStarted;
            saveSettingsProcedure_.SettingRead += SettingRead;

            saveSettingsProcedure_.Start();
        }

        /// <summary>
        /// Called when the setting descriptors are ready to save. Creates a
        /// settings group containing these descriptors and provides the group
        /// to the save procedure for saving.
        /// </summary>
        /// <param name="parameterDocument">Parameter document to send to the device</param>
        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            // The pages of this editor become one group, so only settings on these pages are read.
            List<GroupDescriptor> groups = new List<GroupDescriptor>();
            groups.Add(SettingsGroupBuilder.Build(pages_, parameterDocument));
            saveSettingsProcedure_.ContinueSaveWithGroups(groups);
        }

        /// <summary>
        /// Update the progress bar and text readout
        /// </summary>
        /// <param name="numberOfSettings">the number of settings to be written</param>
        private void SaveStarted(int numberOfSettings)
        {
            // settingsCount_ is kept for the "of N" part of the status text.
            settingsCount_ = numberOfSettings;

            // Value is reset before Maximum changes so the bar never holds a value above a smaller
            // new maximum.
            this._statusStripStatusProgressBar.Value = 0;
            this._statusStripStatusProgressBar.Visible = true;
            this._statusStripStatusProgressBar.Maximum = numberOfSettings;
            // Shows "Reading 1 of N" at once; this also performs one step, so the bar starts one
            // step ahead of the reads.
            SettingRead(0);
        }

        /// <summary>
        /// Update the progress bar and text readout
        /// </summary>
        /// <param name="readCount">the number of settings read</param>
        private void SettingRead(int readCount)
        {
            // readCount is zero-based, so for readCount 4 of 10 the label reads "Reading 5 of 10".
            this._statusStripStatusProgressBar.PerformStep();
            this._statusStripStatusLabel.Text = String.Format(
                "Reading {0} of {1} settings from the device",
                readCount + 1, settingsCount_);
        }

        /// <summary>
        /// Called when descriptors for the device notes are ready to save. We build
        /// the note descriptors from a file comparison request that was sent to the
        /// device during the save. The saveSettingsProcedure_
        /// provides the comparison response in this callback and the note descriptors
        /// are provided.
        /// </summary>
        private void ReadyForNotes()
        {
            saveSettingsProcedure_.ContinueSaveWithNotes(String.Empty, this);
        }

        /// <summary>
        /// Process the settings we just read from the device.
        /// </summary>
        private void SaveSettingsFinished()
        {
            // The page view is given the file before the change flag is cleared.
            pageView_.NotifyParametersAvailable(settingsFile_);

            // de-activate the progress bar

            _statusStripStatusProgressBar.Value = 0;
            _statusStripStatusProgressBar.Visible = false;
            _statusStripStatusLabel.Text = String.Empty;

            // all done with the settings save procedure

            saveSettingsProcedure_.Dispose();
            saveSettingsProcedure_ = null;

            // The flag is cleared and only then is Changed hooked, so filling the file from the
            // device does not enable OK and Apply.
            settingsFile_.ClearChanged();
            settingsFile_.Changed += SettingsFileChanged;
        }

        private void SettingsFileChanged(object sender)
        {
            // Edits made while disconnected leave the buttons disabled; SessionConnected enables
            // them on reconnect.
            _okButton.Enabled = parameterDocument_.Session.IsConnected;
            _applyButton.Enabled = parameterDocument_.Session.IsConnected;
        }

        /// <summary>
        /// Called if reading the settings from the device fails.
        /// </summary>
        /// <param name="reason">reason the readback failed</param>
        private void SaveSettingsFailed(string reason)
        {
            MessageBox.Show(this, "Reading the settings from the device failed:\n\n" + reason, 
                "Error Reading Settings", MessageBoxButtons.OK, MessageBoxIcon.Error );
            // Without readable settings the editor has nothing to show, so the form closes after
            // the message.
            Close();
        }

        /// <summary>
        /// Cancel all inflight init and load operations
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void CancelButtonClick(object sender, EventArgs e)
        {
            // Either procedure may be idle; only one that is still running is cancelled.
            if (saveSettingsProcedure_ != null)
            {
                saveSettingsProcedure_.Cancel("User cancelled the operation");
            }

            if (loadSettingsProcedure_ != null)
            {
                loadSettingsProcedure_.Cancel("User cancelled the operation");
            }
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // OK is Apply plus closing when the write ends, whether it succeeds or fails.
            closeOnLoadFinish_ = true;
            ApplyButtonClick(sender, e);
        }

        /// <summary>
        /// Load the settings into the device
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event arguments</param>
        private void ApplyButtonClick(object sender, EventArgs e)
        {
            // The buttons are disabled and the change flag cleared before writing, so an edit made
            // during the write enables them again through SettingsFileChanged.
            _okButton.Enabled = false;
            _applyButton.Enabled = false;
            settingsFile_.ClearChanged();

            // settingsFile_ must already be read; the buttons only become enabled after
            // SaveSettingsFinished has hooked Changed.
            loadSettingsProcedure_ = new LoadSettingsProcedure(settingsFile_, parameterDocument_,
                LoadSettingsFinished, LoadSettingsFailed, null, null,
                executeShutdownAndReset_,
                executeSaveValues_, null, false);

            loadSettingsProcedure_.GettingRunStatus += GettingRunStatus;
            loadSettingsProcedure_.ShutdownWarning += ShutdownWarning;
            loadSettingsProcedure_.ShuttingDown += ShuttingDown;
            loadSettingsProcedure_.ExecutingPreLoadFunction += ExecutingPreLoadFunction;
            loadSettingsProcedure_.SettingWritten += SettingWritten;
            loadSettingsProcedure_.Saving += Saving;
            loadSettingsProcedure_.Resetting += Resetting;
            loadSettingsProcedure_.ExecutingPostLoadFunction += ExecutingPostLoadFunction;

            // All progress handlers are attached before Start.
            loadSettingsProcedure_.Start();
        }

        /// <summary>
        /// Update the progress bar and text readout
        /// </summary>
        /// <param name="numberOfSettings">the number of settings to be written</param>
        private void GettingRunStatus(int numberOfSettings)
        {
            // The count is stored here so SettingWritten can show "of N" and the bar can fill to
            // N.
            settingsCount_ = numberOfSettings;

            _statusStripStatusProgressBar.Value = 0;
            _statusStripStatusProgressBar.Visible = true;
            _statusStripStatusProgressBar.Maximum = numberOfSettings;
            _statusStripStatusLabel.Text = "Getting RunStatus from the device";
        }

        private void ShutdownWarning(string warning)
        {
            DialogResult result = MessageBox.Show(this, warning, "Shutdown Warning",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

            // Cancel closes the form without resuming the load; OK lets the load shut the device
            // down and continue.
            if (result == DialogResult.Cancel)
            {
                Close();
            }
            else
            {
                loadSettingsProcedure_.ContinueLoadWithShutdown();
            }
        }

        private void ShuttingDown(int numberOfSettings)
        {
            _statusStripStatusLabel.Text = "Shutting down the device";
        }

        private void ExecutingPreLoadFunction(string functionName)
        {
            _statusStripStatusLabel.Text = String.Format("{0}...", functionName);
        }

        private void SettingWritten(int writeCount)
        {
            // writeCount is zero-based: writeCount 0 of 12 shows "Writing 1 of 12".
            _statusStripStatusProgressBar.PerformStep();
            _statusStripStatusLabel.Text = String.Format(
                "Writing {0} of {1} settings to the device",
                writeCount + 1, settingsCount_);
        }

        private void Saving()
        {
            _statusStripStatusLabel.Text = "Saving changes in the device";
        }

        private void Resetting()
        {
            _statusStripStatusLabel.Text = "Resetting the device";
        }

        private void ExecutingPostLoadFunction(string functionName)
        {
            _statusStripStatusLabel.Text = String.Format("{0}...", functionName);
        }

        private void LoadSettingsFinished()
        {
            _statusStripStatusProgressBar.Value = 0;
            _statusStripStatusProgressBar.Visible = false;
            _statusStripStatusLabel.Text = String.Empty;
            // The procedure is released and the flag cleared so the next Apply starts fresh and
            // the buttons stay off until the next edit.
            loadSettingsProcedure_.Dispose();
            loadSettingsProcedure_ = null;
            settingsFile_.ClearChanged();

            if (closeOnLoadFinish_)
            {
                Close();
            }
        }

        /// <summary>
        /// Called if downloading configuration to device fails.
        /// </summary>
        /// <param name="reason">reason for download failure</param>
        private void LoadSettingsFailed(string reason)
        {
            MessageBox.Show(this, "Writing the settings to the device failed:\n\n" + reason,
                "Error Writing Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // On failure the change flag stays cleared, so OK and Apply stay disabled until the
            // user edits again.
            loadSettingsProcedure_.Dispose();
            loadSettingsProcedure_ = null;

            _statusStripStatusProgressBar.Value = 0;
            _statusStripStatusProgressBar.Visible = false;
            _statusStripStatusLabel.Text = String.Empty;

            if (closeOnLoadFinish_)
            {
                Close();
            }
        }

        private SettingsPageView pageView_;
        private readonly PageCollection pages_;
        private SettingsFile settingsFile_;
        private Obtanix.DataAccess.IParameterDocument parameterDocument_;
        private PageCollectionUIController pageToolStripUI_;
        private SaveSettingsProcedure saveSettingsProcedure_;
        private LoadSettingsProcedure loadSettingsProcedure_;
        private int settingsCount_;
        private bool closeOnLoadFinish_;
        private bool executeSaveValues_;
        private bool executeShutdownAndReset_;

        private delegate void MainFormDelegate();
        private delegate DialogResult OpenFileDialogDelegate();

        /// <summary>
        /// Holds reference to the SearchView window.
        /// </summary>
        private SearchView searchView_;

        private System.Windows.Forms.StatusStrip _statusStrip;
        private System.Windows.Forms.ToolStripProgressBar _statusStripStatusProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel _statusStripRangeStatusLabel;
        private Obtanix.ToolKit.PageToolStrip _pageToolStrip;
        private System.Windows.Forms.ToolStripContainer _toolStripContainer1;
        private System.Windows.Forms.Panel _panel1;
        private Obtanix.ToolKit.Tool.Separator _separator1;
        private Obtanix.ToolKit.WorkspacePanel _workspacePanel;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _applyButton;
        private System.Windows.Forms.ToolStripStatusLabel _statusStripStatusLabel;
        private System.ComponentModel.Container components;
    }
}
