/*
 * Lists the event status descriptors of a SidSpecDocument by name, shows the selected one in a
 * property grid, and lets the user remove entries or drop new ones in. Dropped Obtanix.Sid event
 * status descriptors are wrapped in the builder's own EventStatusDescriptor and stored under their
 * name, which is also the list item used as the lookup key. The panel is the property grid's
 * ISite, so editors in the grid can ask it for the two documents and the selected item. Initialize
 * must run before any list or drag event, because the handlers read the documents it stores.
 */
namespace Obtanix.SidBuilder
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.SidBuilder.EventStatusDefinition;
    using Obtanix.SidBuilder.Specification;
    using Obtanix.SidBuilder.Specification.Descriptors;

    internal class EventStatusPanel : UserControl, ISite
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public delegate void ItemAddedListener(object descriptor);

        private SidSpecDocument _sidSpecDocument;
        private ISidDocument _sidDocument;
        private Label _headerLabel;
        private Button _sbRemoveEventStatus;
        private ListBox _eventStatusList;
        private PropertyGrid _itemPropertyGrid;
        private Splitter splitter1;

        public EventStatusPanel()
		{
            // This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Making this panel the grid's site routes the grid's GetService calls to the
			// IServiceProvider implementation below.
			_itemPropertyGrid.Site = this;
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if(!this.IsDisposed)
                if(disposing && components != null)
                {
                    components.Dispose();
                }
            base.Dispose(disposing);
        }

        public void Initialize(SidSpecDocument sidSpecDocument, ISidDocument sidDocument)
        {
	        _sidSpecDocument = sidSpecDocument;
	        _sidDocument = sidDocument;
	        PopulateListBoxItems();
        }

        private void PopulateListBoxItems()
        {
            _eventStatusList.Items.Clear();
            // The grid is cleared first so it never keeps showing a descriptor from before the
            // rebuild; with an empty list it stays cleared.
            _itemPropertyGrid.SelectedObject = null;

            foreach (Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor descriptor in _sidSpecDocument.EventStatusDescriptors.Values)
            {
                // List items are the descriptor names, not the descriptors; the handlers use them
                // as keys into EventStatusDescriptors.
                _eventStatusList.Items.Add(descriptor.Name);
            }
            if (_eventStatusList.Items.Count > 0)
            {
                // Raises SelectedIndexChanged, which puts the first descriptor into the grid.
                _eventStatusList.SelectedIndex = 0;
            }
            _sbRemoveEventStatus.Enabled = (_eventStatusList.Items.Count > 0);
        }

        private void NotifyDataChanged()
        {
            _sidSpecDocument.HasChanged = true;
        }
        #region ISite Members

        object IServiceProvider.GetService(Type serviceType)
		{
			if (serviceType == typeof(ISidDocument))
			{
			    return _sidDocument;
			}

			if (serviceType == typeof(SidSpecDocument))
			{
			    return _sidSpecDocument;
			}

			if (serviceType == typeof(ISite))
			{
			    return this;
			}

			// The selected object is returned only if it implements IEventStatusDetail; otherwise
			// the as cast yields null.
			if (serviceType == typeof(IEventStatusDetail) && _itemPropertyGrid.SelectedObject != null)
			{
				return _itemPropertyGrid.SelectedObject as IEventStatusDetail;
			}
            return null;
		}

		/// <summary>
		/// The grid is the component this site belongs to.
		/// </summary>
		IComponent ISite.Component
		{
			get { return _itemPropertyGrid; }
		}

		bool ISite.DesignMode
		{
			get { return false; }
		}

        #endregion

        private void _sbRemoveEventStatus_Click(object sender, EventArgs e)
        {
	        // The descriptor is disposed before its entry is removed, and the list is then rebuilt
	        // so the selection and the grid follow the shortened collection.
	        Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor eventStatusDescriptor = (Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor)_sidSpecDocument.EventStatusDescriptors[(ParameterName)_eventStatusList.SelectedItem];
            if (eventStatusDescriptor != null)
            {
                eventStatusDescriptor.Dispose();
            }

            Remove((Obtanix.Sid.Descriptors.ParameterName) _eventStatusList.SelectedItem);
            PopulateListBoxItems();
	        NotifyDataChanged();
        }

        private void Remove(ParameterName eventName)
        {
            if (eventName == null)
            {
                return;
            }
            _sidSpecDocument.EventStatusDescriptors.Remove(eventName);
            _sbRemoveEventStatus.Enabled = (_sidSpecDocument.EventStatusDescriptors.Count > 0);
        }

        private void _itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
			NotifyDataChanged();
        }

        private void _eventStatusList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no selection the Remove button is disabled and the grid emptied, so the remove
            // handler normally runs with a selected name.
            _sbRemoveEventStatus.Enabled = (_eventStatusList.SelectedItem != null);
	        if (_eventStatusList.SelectedItem == null)
	        {
		        _itemPropertyGrid.SelectedObject = null;
 	        }
	        else
	        {
		        _itemPropertyGrid.SelectedObject = (Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor)_sidSpecDocument.EventStatusDescriptors[_eventStatusList.SelectedItem];
	        }
        }

        private void _eventStatusList_DragEnter(object sender, DragEventArgs e)
        {
			// The drag is offered Copy only when its data is an ArrayList holding at least one
			// Obtanix.Sid event status descriptor; anything else gets no drop effect.
			if (e.Data.GetDataPresent(typeof(ArrayList)))
			{
				foreach (object obj in (ArrayList) e.Data.GetData(typeof (ArrayList)))
				{
					if (obj is Obtanix.Sid.Descriptors.EventStatusDescriptor)
					{
						e.Effect = DragDropEffects.Copy;
						return;
					}
				}
			}
			e.Effect = DragDropEffects.None;
		}

        private void _eventStatusList_DragDrop(object sender, DragEventArgs e)
        {
			// Dropped elements that are not Obtanix.Sid event status descriptors are skipped.
			foreach (object obj in (ArrayList) e.Data.GetData(typeof (ArrayList)))
			{
                Obtanix.Sid.Descriptors.EventStatusDescriptor descriptor = obj as Obtanix.Sid.Descriptors.EventStatusDescriptor;
                if (descriptor == null)
                {
                    continue;
                }
                // Names already in the collection are skipped, so dropping the same descriptor
                // twice adds it only once.
                if (!_sidSpecDocument.EventStatusDescriptors.Contains(descriptor.Name))
                {
                    Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor des = new Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor(descriptor);
                    _sidSpecDocument.EventStatusDescriptors.Add(des.Name, des);
                    _eventStatusList.Items.Add(des.Name);
                    // Selecting the new entry raises SelectedIndexChanged, which shows it in the
                    // grid.
                    _eventStatusList.SelectedIndex = _eventStatusList.Items.Count - 1;
                    _sbRemoveEventStatus.Enabled = (_sidSpecDocument.EventStatusDescriptors.Count > 0);
                }
			}
			NotifyDataChanged();
        }

        /// <summary>
        /// AllowDrop on the list is what lets DragEnter and DragDrop fire; the click, selection and
        /// property-change handlers are also attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this._headerLabel = new System.Windows.Forms.Label();
            this._sbRemoveEventStatus = new System.Windows.Forms.Button();
            this._eventStatusList = new System.Windows.Forms.ListBox();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.SuspendLayout();
            // 
            // _headerLabel
            // 
            this._headerLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            this._headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._headerLabel.ForeColor = System.Drawing.SystemColors.Window;
            this._headerLabel.Location = new System.Drawing.Point(0, 0);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(513, 25);
            this._headerLabel.TabIndex = 26;
            this._headerLabel.Text = "Event Status";
            // 
            // _sbRemoveEventStatus
            // 
            this._sbRemoveEventStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._sbRemoveEventStatus.Location = new System.Drawing.Point(4, 365);
            this._sbRemoveEventStatus.Name = "_sbRemoveEventStatus";
            this._sbRemoveEventStatus.Size = new System.Drawing.Size(75, 23);
            this._sbRemoveEventStatus.TabIndex = 28;
            this._sbRemoveEventStatus.Text = "Remove";
            this._sbRemoveEventStatus.UseVisualStyleBackColor = true;
            this._sbRemoveEventStatus.Click += new System.EventHandler(this._sbRemoveEventStatus_Click);
            // 
            // _eventStatusList
            // 
            this._eventStatusList.AllowDrop = true;
            this._eventStatusList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._eventStatusList.FormattingEnabled = true;
            this._eventStatusList.Location = new System.Drawing.Point(0, 28);
            this._eventStatusList.Name = "_eventStatusList";
            this._eventStatusList.Size = new System.Drawing.Size(510, 316);
            this._eventStatusList.TabIndex = 29;
            this._eventStatusList.SelectedIndexChanged += new System.EventHandler(this._eventStatusList_SelectedIndexChanged);
            this._eventStatusList.DragDrop += new System.Windows.Forms.DragEventHandler(this._eventStatusList_DragDrop);
            this._eventStatusList.DragEnter += new System.Windows.Forms.DragEventHandler(this._eventStatusList_DragEnter);
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPropertyGrid.Location = new System.Drawing.Point(272, 25);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.Size = new System.Drawing.Size(241, 366);
            this._itemPropertyGrid.TabIndex = 30;
            this._itemPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._itemPropertyGrid_PropertyValueChanged);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter1.Location = new System.Drawing.Point(269, 25);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 366);
            this.splitter1.TabIndex = 31;
            this.splitter1.TabStop = false;
            // 
            // EventStatusPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this._itemPropertyGrid);
            this.Controls.Add(this._eventStatusList);
            this.Controls.Add(this._sbRemoveEventStatus);
            this.Controls.Add(this._headerLabel);
            this.Name = "EventStatusPanel";
            this.Size = new System.Drawing.Size(513, 391);
            this.ResumeLayout(false);
        }
        #region ISite Members

        /// <summary>
        /// Container and Name forward to the panel's own values, so the site reports the panel's
        /// name.
        /// </summary>
        IContainer ISite.Container
        {
            get { return this.Container; }
        }

        string ISite.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        #endregion
    }
}
