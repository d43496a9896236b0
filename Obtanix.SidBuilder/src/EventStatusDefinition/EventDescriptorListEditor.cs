using System.ComponentModel;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// This component provides the ability to edit a list of event descriptors.
    /// </summary>
    public class EventDescriptorListEditor : System.Windows.Forms.Form
    {
        /// <summary>
        /// The list of event descriptors currently being edited.
        /// </summary>
        private System.Collections.Generic.List<Specification.Descriptors.EventDescriptor> _currentList;

        /// <summary>
        /// The needed designer private components object.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// A means to close this control.
        /// </summary>
        private System.Windows.Forms.Button _sbClose;

        /// <summary>
        /// Horizontal separator displayed on the control.
        /// </summary>
        private Separator separator1;

        /// <summary>
        /// The remove descriptor button.
        /// </summary>
        private System.Windows.Forms.Button _sbRemove;

        /// <summary>
        /// The add descriptor button.
        /// </summary>
        private System.Windows.Forms.Button _sbAdd;

        /// <summary>
        /// The property grid for the object type being edited.
        /// </summary>
        private System.Windows.Forms.PropertyGrid _objectProperty;

        /// <summary>
        /// The list box to display the event descriptors.
        /// </summary>
        private System.Windows.Forms.ListBox _lbObjectList;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDescriptorListEditor"/> class.
        /// </summary>
        /// <param name="eventDescriptorList">The list of event descriptors to be edited.</param>
        /// <param name="site">The site to utilized for the control services.</param>
        public EventDescriptorListEditor(System.Collections.Generic.List<Specification.Descriptors.EventDescriptor> eventDescriptorList, System.ComponentModel.ISite site)
        {
            InitializeComponent();
            
            // Both the form and the property grid share the host's site, so GetService in
            // AddChangeConstantEntry and the grid's editors resolve services through the host.
            Site = site;
            _objectProperty.Site = site;

            foreach(Specification.Descriptors.EventDescriptor eventDesc in eventDescriptorList)
                _lbObjectList.Items.Add(eventDesc);

            // Selecting the first item raises SelectedIndexChanged, which loads it into the grid.
            // An empty list leaves the grid blank.
            if (_lbObjectList.Items.Count > 0)
                _lbObjectList.SelectedItem = _lbObjectList.Items[0];

            // Remove is enabled only while something is selected, because _sbRemove_Click casts
            // SelectedItem without a null check.
            _sbRemove.Enabled = (_lbObjectList.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Gets the current list of event descriptors.
        /// </summary>
        public System.Collections.Generic.List<Specification.Descriptors.EventDescriptor> CurrentList
        {
            // Null until the form has started closing, so read it only after the dialog returns.
            get { return _currentList; }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Rebuilt from the list box on every close, in display order, so added descriptors are
            // included and removed ones are gone. The list passed to the constructor is never
            // modified.
            _currentList = new System.Collections.Generic.List<Specification.Descriptors.EventDescriptor>();
            foreach (Specification.Descriptors.EventDescriptor eventDesc in _lbObjectList.Items)
                _currentList.Add(eventDesc);

            base.OnClosing(e);
        }

        private void _sbAdd_Click(object sender, System.EventArgs e)
        {
            Specification.Descriptors.EventDescriptor eventDesc = new Specification.Descriptors.EventDescriptor();
            int retItem = _lbObjectList.Items.Add(eventDesc);
            // Selecting the index returned by Add shows the new blank descriptor in the grid.
            _lbObjectList.SetSelected(retItem, true);

            _sbRemove.Enabled = (_lbObjectList.SelectedItems.Count > 0);

            // The host is told about the new descriptor only after it is in the list and selected.
            // Nothing happens when no IEventStatusDetail service is available.
            AddChangeConstantEntry(eventDesc);
        }

        private void _sbRemove_Click(object sender, System.EventArgs e)
        {
            ((Specification.Descriptors.EventDescriptor)_lbObjectList.SelectedItem).Dispose();
            // The descriptor is disposed before it leaves the list and will not appear in
            // CurrentList.
            _lbObjectList.Items.Remove(_lbObjectList.SelectedItem);
            _sbRemove.Enabled = (_lbObjectList.SelectedItems.Count > 0);
        }

        private void _sbClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void _lbObjectList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _objectProperty.SelectedObject = _lbObjectList.SelectedItem;
            _sbRemove.Enabled = (_lbObjectList.SelectedItems.Count > 0);
        }

        private void _objectProperty_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            // The problem here is that the _lbObjectList.Items[ListBox.SelectedIndex].Test will already contain the updated property values.
            // This makes it impossible to get the specific index item to be updated.  Therefore, we must assume that we will end up looping
            // through every single item in the list to update the display with the property values that have been set.
            Specification.Descriptors.EventDescriptor[] items = new Specification.Descriptors.EventDescriptor[_lbObjectList.Items.Count];
            // Items are copied out before Clear empties the collection. Re-adding every item makes
            // the list box redraw each descriptor's text with its edited values.
            _lbObjectList.Items.CopyTo(items, 0);
            int selectedIndex = _lbObjectList.SelectedIndex;
            _lbObjectList.Items.Clear();
            foreach (Specification.Descriptors.EventDescriptor o in items)
                _lbObjectList.Items.Add(o);
            _lbObjectList.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Calls the edit constants value request event for the host.
        /// </summary>
        /// <param name="eventDescriptor">The event descriptor to edit.</param>
        private void AddChangeConstantEntry(Specification.Descriptors.EventDescriptor eventDescriptor)
        {
            var eventStatusObj = GetService(typeof(IEventStatusDetail)) as IEventStatusDetail;
            if (eventStatusObj != null)
                eventStatusObj.AddChangeConstantEntry(eventDescriptor);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// This method initializes all the components within this container.
        /// </summary>
        private void InitializeComponent()
        {
            this._sbClose = new System.Windows.Forms.Button();
            this.separator1 = new Separator();
            this._sbRemove = new System.Windows.Forms.Button();
            this._sbAdd = new System.Windows.Forms.Button();
            this._objectProperty = new System.Windows.Forms.PropertyGrid();
            this._lbObjectList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // _sbClose
            // 
            this._sbClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._sbClose.Location = new System.Drawing.Point(360, 378);
            this._sbClose.Name = "_sbClose";
            this._sbClose.Size = new System.Drawing.Size(75, 23);
            this._sbClose.TabIndex = 11;
            this._sbClose.Text = "Close";
            this._sbClose.UseVisualStyleBackColor = true;
            this._sbClose.Click += new System.EventHandler(this._sbClose_Click);
            // 
            // separator1
            // 
            this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.separator1.Location = new System.Drawing.Point(6, 358);
            this.separator1.Name = "separator1";
            this.separator1.Size = new System.Drawing.Size(429, 14);
            this.separator1.TabIndex = 10;
            this.separator1.TabStop = false;
            // 
            // _sbRemove
            // 
            this._sbRemove.Enabled = false;
            this._sbRemove.Location = new System.Drawing.Point(102, 328);
            this._sbRemove.Name = "_sbRemove";
            this._sbRemove.Size = new System.Drawing.Size(75, 23);
            this._sbRemove.TabIndex = 9;
            this._sbRemove.Text = "Remove";
            this._sbRemove.UseVisualStyleBackColor = true;
            this._sbRemove.Click += new System.EventHandler(this._sbRemove_Click);
            // 
            // _sbAdd
            // 
            this._sbAdd.Location = new System.Drawing.Point(21, 328);
            this._sbAdd.Name = "_sbAdd";
            this._sbAdd.Size = new System.Drawing.Size(75, 23);
            this._sbAdd.TabIndex = 8;
            this._sbAdd.Text = "Add";
            this._sbAdd.UseVisualStyleBackColor = true;
            this._sbAdd.Click += new System.EventHandler(this._sbAdd_Click);
            // 
            // _objectProperty
            // 
            this._objectProperty.Location = new System.Drawing.Point(199, 12);
            this._objectProperty.Name = "_objectProperty";
            this._objectProperty.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this._objectProperty.Size = new System.Drawing.Size(236, 340);
            this._objectProperty.TabIndex = 7;
            this._objectProperty.ToolbarVisible = false;
            this._objectProperty.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._objectProperty_PropertyValueChanged);
            // 
            // _lbObjectList
            // 
            this._lbObjectList.FormattingEnabled = true;
            this._lbObjectList.Location = new System.Drawing.Point(6, 12);
            this._lbObjectList.Name = "_lbObjectList";
            this._lbObjectList.Size = new System.Drawing.Size(186, 303);
            this._lbObjectList.TabIndex = 6;
            this._lbObjectList.SelectedIndexChanged += new System.EventHandler(this._lbObjectList_SelectedIndexChanged);
            // 
            // EventDescriptorListEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._sbClose;
            this.ClientSize = new System.Drawing.Size(441, 408);
            this.Controls.Add(this._sbClose);
            this.Controls.Add(this.separator1);
            this.Controls.Add(this._sbRemove);
            this.Controls.Add(this._sbAdd);
            this.Controls.Add(this._objectProperty);
            this.Controls.Add(this._lbObjectList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventDescriptorListEditor";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Event Descriptor List Editor";
            this.ResumeLayout(false);
        }
    }
}
