using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Editors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.Sid;

namespace Obtanix.SidBuilder.Wizard {
	/// <summary>
	/// Displays the user interface both for displaying the list of arrays and allowing the end user to add a new one.
	/// </summary>
	internal class ArraySelectionPanel : System.Windows.Forms.UserControl, ISite, IServiceProvider {
        				        				        				
		/// <summary>
		/// Initializes the wizard page
		/// </summary>
        public ArraySelectionPanel(ISidDocument sidDocument) {
            _sidDocument = sidDocument;
			InitializeComponent();
            // The grid resolves services through this site, so its editors get the documents from
            // IServiceProvider.GetService below. This must follow InitializeComponent, which
            // creates the grid.
            _itemPropertyGrid.Site = this;
            // The list is empty until Initialize, so Remove starts disabled.
            SetRemoveButtonEnabled();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            _centerPanel = new Panel();
            _arraysListBox = new ListBox();
            _centerSouthPanel = new Panel();
            _removeButton = new Button();
            _addButton = new Button();
            _itemPropertyGrid = new PropertyGrid();
            _centerSouthWestPanel = new Panel();
            _centerPanel.SuspendLayout();
            _centerSouthPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _centerPanel
            // 
            _centerPanel.Controls.Add(_arraysListBox);
            _centerPanel.Controls.Add(_centerSouthPanel);
            _centerPanel.Controls.Add(_itemPropertyGrid);
            _centerPanel.Dock = DockStyle.Fill;
            _centerPanel.Location = new Point(0, 0);
            _centerPanel.Name = "_centerPanel";
            _centerPanel.Padding = new Padding(0, 25, 0, 0);
            _centerPanel.Size = new Size(484, 364);
            _centerPanel.TabIndex = 14;
            // 
            // _arraysListBox
            // 
            _arraysListBox.Dock = DockStyle.Fill;
            _arraysListBox.Location = new Point(0, 25);
            _arraysListBox.Name = "_arraysListBox";
            _arraysListBox.Size = new Size(309, 309);
            _arraysListBox.TabIndex = 23;
            _arraysListBox.SelectedIndexChanged += new EventHandler(_arraysListBox_SelectedIndexChanged);
            // 
            // _centerSouthPanel
            // 
            _centerSouthPanel.Controls.Add(_removeButton);
            _centerSouthPanel.Controls.Add(_addButton);
            _centerSouthPanel.Dock = DockStyle.Bottom;
            _centerSouthPanel.Location = new Point(0, 334);
            _centerSouthPanel.Name = "_centerSouthPanel";
            _centerSouthPanel.Size = new Size(309, 30);
            _centerSouthPanel.TabIndex = 22;
            // 
            // _removeButton
            // 
            _removeButton.Location = new Point(88, 4);
            _removeButton.Name = "_removeButton";
            _removeButton.Size = new Size(72, 24);
            _removeButton.TabIndex = 22;
            _removeButton.Text = "Remove";
            _removeButton.Click += new EventHandler(_removeButton_Click);
            // 
            // _addButton
            // 
            _addButton.Location = new Point(8, 4);
            _addButton.Name = "_addButton";
            _addButton.Size = new Size(72, 24);
            _addButton.TabIndex = 21;
            _addButton.Text = "New Array";
            _addButton.Click += new EventHandler(_addButton_Click);
            // 
            // _itemPropertyGrid
            // 
            _itemPropertyGrid.Dock = DockStyle.Right;
            _itemPropertyGrid.LineColor = SystemColors.ScrollBar;
            _itemPropertyGrid.Location = new Point(309, 25);
            _itemPropertyGrid.Name = "_itemPropertyGrid";
            _itemPropertyGrid.PropertySort = PropertySort.Categorized;
            _itemPropertyGrid.Size = new Size(175, 339);
            _itemPropertyGrid.TabIndex = 15;
            _itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(_itemPropertyGrid_PropertyValueChanged);
            // 
            // _centerSouthWestPanel
            // 
            _centerSouthWestPanel.Location = new Point(188, 16);
            _centerSouthWestPanel.Name = "_centerSouthWestPanel";
            _centerSouthWestPanel.Size = new Size(200, 30);
            _centerSouthWestPanel.TabIndex = 23;
            // 
            // ArraySelectionPanel
            // 
            Controls.Add(_centerPanel);
            Name = "ArraySelectionPanel";
            Size = new Size(484, 364);
            _centerPanel.ResumeLayout(false);
            _centerSouthPanel.ResumeLayout(false);
            ResumeLayout(false);
		}

        /// <summary>
        /// This is the delegate that gets called any time a new array is selected from the list.
        /// </summary>
        public ArraySelectionDelegate ArraySelectionEventHandler {
            get { return _arraySelectionDelegate; }
            set { _arraySelectionDelegate = value; }
        }

        /// <summary>
        /// This property gets the array spec item descriptor from the currently selected value in the list.
        /// </summary>
        public SpecItemDescriptor SelectedArray {
            get { return (SpecItemDescriptor)_arraysListBox.SelectedItem; }
        }

        /// <summary>
        /// Initializes with the provided arrays descriptors.
        /// </summary>
        public void Initialize(SidSpecDocument sidSpecDocument) {
            _sidSpecDocument = sidSpecDocument;

            // Clearing first lets Initialize be called again for another document without keeping
            // its arrays or showing a stale item in the grid.
            _arraysListBox.Items.Clear();
            _itemPropertyGrid.SelectedObject = null;

            foreach (SpecItemDescriptor descriptor in _sidSpecDocument.ArrayDescriptors.Values) {
                _arraysListBox.Items.Add(descriptor);
            }

            // Selecting the first item raises SelectedIndexChanged, which fills the grid, notifies
            // the delegate and enables Remove. With no arrays, nothing is selected.
            if (_arraysListBox.Items.Count > 0) {
                _arraysListBox.SelectedItem = _arraysListBox.Items[0];
            }

        }

        /// <summary>
        /// This handles the event when the user clicks the add button to create a new array.
        /// </summary>
        void _addButton_Click(object sender, EventArgs e) {
            ArrayCreationForm arrayCreationForm = new ArrayCreationForm(null, new List<MultiParamArrayElementDescriptor>(), _sidDocument, _sidSpecDocument);
			
			if(arrayCreationForm.ShowDialog(this) == DialogResult.OK) {
				SpecItemDescriptor arrayDescriptor = arrayCreationForm.ArrayDescriptor;

                // Names must be unique. A duplicate is reported and added to neither the document
                // nor the list.
                if (_sidSpecDocument.ArrayDescriptors.Contains(arrayDescriptor.Name)) {
                    MessageBox.Show(this, arrayDescriptor.Name + " already exists.");
                    return;
                }

				// The document and the list box are both updated so they hold the same arrays.
				_sidSpecDocument.ArrayDescriptors.Add(arrayDescriptor.Name, arrayDescriptor);
                _arraysListBox.Items.Add(arrayDescriptor);
			}

			arrayCreationForm.Dispose();
        }

        /// <summary>
        /// Returns the service object of the specified type.
        /// </summary>
        protected override object GetService(Type service) {
            return base.GetService(service);
        }

        /// <summary>
        ///  This handles the event when the user clicks the remove button.
        /// </summary>
        void _removeButton_Click(object sender, System.EventArgs e) {
            Remove();
        }

        /// <summary>
        /// This sets the remove button enabled state.
        /// </summary>
        private void  SetRemoveButtonEnabled() {
            _removeButton.Enabled = _arraysListBox.SelectedItem != null;
        }

        /// <summary>
        /// This removes the selected array.
        /// </summary>
        void Remove() {
            // Both calls read SelectedItem. Removing from the list first would change the
            // selection before the document sees it. Remove is only enabled while an item is
            // selected.
            _sidSpecDocument.ArrayDescriptors.Remove(_arraysListBox.SelectedItem);
            _arraysListBox.Items.Remove(_arraysListBox.SelectedItem);
        }

        /// <summary>
        /// This handles the event where a the item property grid changes. In this case its primarly checking to make sure that a user put an escaped nmae that's still unique.
        /// </summary>
        void _itemPropertyGrid_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e) {
            // Only escaped-name edits are checked. The new value is compared with every array's
            // escaped name.
            if (e.ChangedItem.Label.Equals("EscapedName")) {
                SpecItemDescriptor selectedValue = (SpecItemDescriptor)_arraysListBox.SelectedItem;

                foreach (SpecItemDescriptor descriptor in _sidSpecDocument.ArrayDescriptors.Values) {
                    if (ReferenceEquals(descriptor, selectedValue)) continue;
                    if (!descriptor.Name.EscapedName.Equals(e.ChangedItem.Value)) continue;

                    MessageBox.Show(this, "Array user name already exists.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // PropertyValueChanged fires after the grid has applied the value, so the old
                    // name is rebuilt from e.OldValue and the grid refreshed to show it.
                    selectedValue.Name = new ParameterName((string)e.OldValue);
                    _itemPropertyGrid.Refresh();

                    return;
                }
            }
        }

        /// <summary>
        /// This event is called when a new array is selected from the list.
        /// </summary>
        void _arraysListBox_SelectedIndexChanged(object sender, EventArgs e) {
            _itemPropertyGrid.SelectedObject = _arraysListBox.SelectedItem;
            // Reports false when the selection is cleared, so the caller can disable its next
            // step.
            _arraySelectionDelegate?.Invoke(_arraysListBox.SelectedItem != null);
            SetRemoveButtonEnabled();
        }

        #region ISite Members

        /// <summary>
        /// The sited component is the property grid, not this panel.
        /// </summary>
        IComponent ISite.Component => _itemPropertyGrid;

        /// <summary>
        /// Always reports run time, so the grid and its editors act as they do outside a designer.
        /// </summary>
        bool ISite.DesignMode => false;

        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Only these two types are served. Every other request gets null, and the base class is
        /// not asked.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType) {

            if (serviceType == typeof(ISidDocument)) {
                return _sidDocument;
            }

            if (serviceType == typeof(SidSpecDocument)) {
                return _sidSpecDocument;
            }

            return null;
        }
        #endregion

        #region ISite Members

        IContainer ISite.Container => Container;

        string ISite.Name {
            get => Name;
            set => Name = value;
        }

        #endregion

        /// <summary>
        /// This delegate is specified to handle all arrays selection changed events.
        /// </summary>
        public delegate void ArraySelectionDelegate(bool arraySelected);
        private ArraySelectionDelegate _arraySelectionDelegate;
        
        private SidSpecDocument _sidSpecDocument;
        private ISidDocument _sidDocument;
        private System.Windows.Forms.Panel _centerPanel;
        private System.Windows.Forms.PropertyGrid _itemPropertyGrid;
        private System.Windows.Forms.Panel _centerSouthPanel;
        private System.Windows.Forms.Button _removeButton;
        private System.Windows.Forms.Panel _centerSouthWestPanel;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.ListBox _arraysListBox;
    }
}
