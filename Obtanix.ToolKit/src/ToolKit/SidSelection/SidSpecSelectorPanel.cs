namespace Obtanix.ToolKit.SidSelection
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Forms;

    using Obtanix.Settings;
    using Obtanix.Sid;

    using Cursors = System.Windows.Forms.Cursors;
    using Label = System.Windows.Forms.Label;
    using ListView = System.Windows.Forms.ListView;
    using Panel = System.Windows.Forms.Panel;
    using Separator = Obtanix.ToolKit.Tool.Separator;

    #endregion

    /// <summary>
    /// Sid specification selector panel.
    /// </summary>
    public partial class SidSpecSelectorPanel : UserControl
    {
        #region Data Members

        /// <summary>
        /// Selected SID document
        /// </summary>
        private ISidDocument _sidDocument;

        /// <summary>
        /// Service provider used to create a SID document from a SID source tag.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Owner that invokes this panel.
        /// </summary>
        private readonly Window _owner;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when an error occurred trying to open the SID file that was selected.
        /// </summary>
        public event Action<string> SidCreationError;

        /// <summary>
        /// Occurs when the selection changes between sid specifications
        /// </summary>
        public event Action<bool> SidSelectionChanged;

        /// <summary>
        /// Occurs when a valid Sid file is successfully chosen.
        /// </summary>
        public event Action<ISidDocument> SidSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SidSpecSelectorPanel" /> class.
        /// </summary>
        public SidSpecSelectorPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SidSpecSelectorPanel"/> class. 
        /// </summary>
        /// <param name="serviceProvider">The service provider. </param>
        /// <param name="owner">The ower.</param>
        public SidSpecSelectorPanel(IServiceProvider serviceProvider, Window owner)
            : this()
        {
            // Every SID lookup goes through this provider. The parameterless constructor leaves it
            // null.
            this._serviceProvider = serviceProvider;
            this._owner = owner;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the message text.
        /// </summary>
        public string Message
        {
            get { return _msgLabel.Text; }
            set { _msgLabel.Text = value; }
        }

        /// <summary>
        /// Gets Sid Document.
        /// </summary>
        public ISidDocument SidDocument
        {
            get
            {
                // Created on first read from the item selected at that moment. That needs at least
                // one selected item, or SelectedItems[0] throws. Later reads return the cached
                // document until the selection changes or a double-click opens another.
                if (this._sidDocument == null)
                {
                    // This also raises SidSelected or SidCreationError, so reading the property
                    // can fire events. On failure it returns null.
                    this.CreateSidDocument((string)_listView.SelectedItems[0].Tag);
                }

                return this._sidDocument;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a sid document based on the sid file selected.
        /// </summary>
        private void CreateSidDocument(string sidFilePath)
        {
            try
            {
                // A null result and an exception end in the same error event with a fixed message;
                // only the trace gets exception details.
                _sidDocument = SidDocumentProvider.OpenSidDocument(sidFilePath);

                if (_sidDocument == null)
                {
                    this.NotifySidCreationError();
                }
                else
                {
                    this.NotifySidSelected();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("SidSelectorPanel:  Sid Creation Error\n" + e.ToString());
                this.NotifySidCreationError();
            }
        }

        /// <summary>
        /// Gets SID Document Provider service.
        /// </summary>
        private ISidDocumentProvider SidDocumentProvider
        {
            get 
            {
                // Looked up on every access, including from DoWork on the worker thread.
                return (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            }
        }

        /// <summary>
        /// Notifies subscribers to SidSelected events.
        /// </summary>
        private void NotifySidSelected()
        {
            if (this.SidSelected != null)
            {
                this.SidSelected(_sidDocument);
            }
        }

        /// <summary>
        /// Notifies subscribers to SidCreation errors.
        /// </summary>
        private void NotifySidCreationError()
        {
            if(this.SidCreationError != null)
            {
                this.SidCreationError("Error reading SID file.");
            }
        }

        /// <summary>
        /// Compares sid file properties.  Copies from other directories that contain exact copies will not appear
        /// in the list more than once.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CheckForDuplicateSpecification(ListViewItem item)
        {
            // Duplicates are judged only by the first column's text, the specification.
            // Description and file path are ignored, so the first file seen with a given name
            // wins.
            foreach (ListViewItem lvi in _listView.Items)
            {
                if (lvi.Text == item.Text) 
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Populates the SID file list view with the sid file properties.
        /// </summary>
        private void PopulateListView()
        {
            // The button stays disabled until the completed handler re-enables it. This keeps the
            // folders dialog from reloading while the worker is busy, since RunWorkerAsync throws
            // if called then.
            _sidLocationsButton.Enabled = false;
            this.Cursor = Cursors.WaitCursor;

            _listView.SelectedItems.Clear();
            _listView.SelectedIndices.Clear();
            _listView.Items.Clear();
            _backgroundWorker.RunWorkerAsync();
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Raises the <see cref="UserControl.OnLoad" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            PopulateListView();

            base.OnLoad(e);
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Occurs when the user selects or deselects an item in the lis control
        /// and triggers the sid selection valid event.
        /// </summary>
        private void _listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            this._sidDocument = null;

            if (this.SidSelectionChanged != null)
            {
                // True means exactly one item is selected. MultiSelect is off, so this is one item
                // versus none.
                this.SidSelectionChanged(_listView.SelectedItems.Count == 1);
            }              
        }

        /// <summary>
        /// Occurs when user double-clicks on a item in the list view control.
        /// </summary>
        private void _listView_DoubleClick(object sender, EventArgs e)
        {
            this.CreateSidDocument((string)_listView.SelectedItems[0].Tag);
        }

        /// <summary>
        /// Invokes <see cref="FoldersView"/> dialog.
        /// </summary>
        private void _sidLocationsButton_Click(object sender, EventArgs e)
        {
            FoldersViewModel fvm = 
                new FoldersViewModel(
                    new FoldersView(), 
                    this, 
                    _serviceProvider,
                    "SID Files");

            fvm.Title = "SID File Directories";
            fvm.DescriptionText =
                string.Format(
                    "Select the folder paths that will be used to store SID Files.  \n\n{0} is always searched first.",
                    ToolKitApplication.SidFileCacheDirectory);

            fvm.Directories =
                new System.Collections.ObjectModel.ObservableCollection<string>(ApplicationProperties.Singleton.SidFileDirectories);

            if (fvm.ShowDialog().Approved)
            {
                // Directories are saved and the list reloaded only when the dialog is approved.
                ApplicationProperties.Singleton.SidFileDirectories =
                   new System.Collections.Generic.List<string>(fvm.Directories);

                PopulateListView();
            }
        }

        /// <summary>
        /// Puts the sid file property information in the listview control and
        /// resets the mouse cursor to default mode.
        /// </summary>
        private void _backgroundWorker_RunWorkerCompleted(
            object sender, 
            RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork. A control disposed meanwhile is left untouched.
            if (this.IsDisposed)
                return; // Form was closed.

            _listView.BeginUpdate();

            // Reused for every row; each ListViewItem builds its own sub-items from the array's
            // current strings.
            string[] items = new string[2];
            SidFileProperties[] properties = e.Error == null ? e.Result as SidFileProperties[] : null;

            // A null or non-array result leaves the list empty, but the cursor and button are
            // still restored below.
            if (properties != null)
            {
               
                foreach (SidFileProperties vProperty in properties)
                {
                    items[0] = vProperty.Specification;
                    items[1] = vProperty.Description;

                    ListViewItem listViewItem = new ListViewItem(items);
                    // The file path is kept in Tag; SidDocument and double-click open the file
                    // from it.
                    listViewItem.Tag = vProperty.FileName;

                    if (!CheckForDuplicateSpecification(listViewItem))
                        _listView.Items.Add(listViewItem);
                }

                foreach(ColumnHeader columnHeader in _listView.Columns)
                {
                    // A width of -2 sizes each column to fit both its header and its content. It
                    // is applied after the rows are added so the content counts.
                    columnHeader.Width = -2;
                }
            }

            _listView.EndUpdate();

            this.Cursor = Cursors.Default;
            _sidLocationsButton.Enabled = true;
        }

        /// <summary>
        /// Performs the sid file property reading on a background thread.
        /// </summary>
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it must not touch controls. The result reaches
            // RunWorkerCompleted through e.Result.
            e.Result = SidDocumentProvider.GetSidFileProperties();
        }
        #endregion
    }
}
