/*
 * Lets the user browse, add and remove the array descriptors held by a SidSpecDocument, whose
 * ArrayDescriptors are keyed by descriptor name. The constructor fills a sorted list box with
 * those names. Picking a name shows that descriptor in the property grid. New Array collects a
 * descriptor through ArrayCreationForm and stores it under its name, and Remove deletes the
 * selected one from both the document and the list. The form also serves as the grid's site, so
 * the grid can reach the ISidDocument and SidSpecDocument passed to the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.SidBuilder.Editors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;


namespace Obtanix.SidBuilder
{
    /// <summary>
    /// Implementing ISite and IServiceProvider lets the form answer service requests made through
    /// the property grid's site with its own two documents.
    /// </summary>
    internal class ArrayForm : Form, ISite, IServiceProvider
    {
        private SidSpecDocument _sidSpecDocument;
        private ISidDocument _sidDocument;
        private System.Windows.Forms.Panel _panel1;
        private System.Windows.Forms.Button _oKButton;
        private System.Windows.Forms.Panel _centerPanel;
        private System.Windows.Forms.ListBox _arraysListBox;
        private System.Windows.Forms.Panel _centerSouthPanel;
        private System.Windows.Forms.Button _removeButton;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.PropertyGrid _itemPropertyGrid;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        public ArrayForm(SidSpecDocument sidSpecDocument, ISidDocument sidDocument)
        {
            _sidSpecDocument = sidSpecDocument;
            _sidDocument = sidDocument;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            _arraysListBox.Items.Clear();
            _itemPropertyGrid.SelectedObject = null;
            // Makes this form the grid's site, so service requests made through that site reach
            // the explicit IServiceProvider.GetService below.
            _itemPropertyGrid.Site = this;
            foreach (SpecItemDescriptor descriptor in _sidSpecDocument.ArrayDescriptors.Values)
            {
                // Only the names go into the list; the descriptor is looked up again by name
                // whenever the selection changes.
                _arraysListBox.Items.Add(descriptor.Name);
            }
            if (_arraysListBox.Items.Count > 0)
            {
                // The list is sorted, so this picks the alphabetically first name, and the
                // selection change runs _arraysListBox_SelectedIndexChanged to fill the grid and
                // enable Remove. With no arrays the grid stays empty and Remove stays disabled.
                _arraysListBox.SelectedItem = _arraysListBox.Items[0];
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// <param name="disposing">If disposing equals true, all resources will be disposed</param>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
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
            this._panel1 = new System.Windows.Forms.Panel();
            this._oKButton = new System.Windows.Forms.Button();
            this._centerPanel = new System.Windows.Forms.Panel();
            this._arraysListBox = new System.Windows.Forms.ListBox();
            this._centerSouthPanel = new System.Windows.Forms.Panel();
            this._removeButton = new System.Windows.Forms.Button();
            this._addButton = new System.Windows.Forms.Button();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this._panel1.SuspendLayout();
            this._centerPanel.SuspendLayout();
            this._centerSouthPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._oKButton);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 361);
            this._panel1.Name = "panel1";
            this._panel1.Size = new System.Drawing.Size(472, 36);
            this._panel1.TabIndex = 28;
            // 
            // _oKButton
            // 
            this._oKButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this._oKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._oKButton.Location = new System.Drawing.Point(368, 8);
            this._oKButton.Name = "_oKButton";
            this._oKButton.Size = new System.Drawing.Size(75, 23);
            this._oKButton.TabIndex = 0;
            this._oKButton.Text = "&OK";
            // 
            // _centerPanel
            // 
            this._centerPanel.Controls.Add(this._arraysListBox);
            this._centerPanel.Controls.Add(this._centerSouthPanel);
            this._centerPanel.Controls.Add(this._itemPropertyGrid);
            this._centerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._centerPanel.Location = new System.Drawing.Point(0, 0);
            this._centerPanel.Name = "_centerPanel";
            this._centerPanel.Size = new System.Drawing.Size(472, 361);
            this._centerPanel.TabIndex = 29;
            // 
            // _arraysListBox
            // 
            this._arraysListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._arraysListBox.Location = new System.Drawing.Point(0, 0);
            this._arraysListBox.Name = "_arraysListBox";
            this._arraysListBox.Size = new System.Drawing.Size(297, 331);
            this._arraysListBox.Sorted = true;
            this._arraysListBox.TabIndex = 29;
            this._arraysListBox.SelectedIndexChanged += new System.EventHandler(this._arraysListBox_SelectedIndexChanged);
            // 
            // _centerSouthPanel
            // 
            this._centerSouthPanel.Controls.Add(this._removeButton);
            this._centerSouthPanel.Controls.Add(this._addButton);
            this._centerSouthPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._centerSouthPanel.Location = new System.Drawing.Point(0, 331);
            this._centerSouthPanel.Name = "_centerSouthPanel";
            this._centerSouthPanel.Size = new System.Drawing.Size(297, 30);
            this._centerSouthPanel.TabIndex = 28;
            // 
            // _removeButton
            // 
            this._removeButton.Enabled = false;
            this._removeButton.Location = new System.Drawing.Point(88, 4);
            this._removeButton.Name = "_removeButton";
            this._removeButton.Size = new System.Drawing.Size(72, 24);
            this._removeButton.TabIndex = 22;
            this._removeButton.Text = "Remove";
            this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
            // 
            // _addButton
            // 
            this._addButton.Location = new System.Drawing.Point(8, 4);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(72, 24);
            this._addButton.TabIndex = 21;
            this._addButton.Text = "New Array";
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(297, 0);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._itemPropertyGrid.Size = new System.Drawing.Size(175, 361);
            this._itemPropertyGrid.TabIndex = 27;
            // 
            // ArrayForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 397);
            this.ControlBox = false;
            this.Controls.Add(this._centerPanel);
            this.Controls.Add(this._panel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ArrayForm";
            this.Text = "Arrays";
            this._panel1.ResumeLayout(false);
            this._centerPanel.ResumeLayout(false);
            this._centerSouthPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        protected override object GetService(Type service)
        {
            // Each requested service type is written to the console before it is answered.
            Console.WriteLine(service.ToString());
            if (service == typeof(SidProjectDocument))
            {
                // SidProjectDocument requests get null instead of whatever the base lookup would
                // return.
                return null;
            }
            return base.GetService(service);
        }

        #region Event Handlers
        //////////////////////////////////////////////////////////////////////////////
        //
        // Event Handlers
        //
        //////////////////////////////////////////////////////////////////////////////

        #region Controls

        private void _arraysListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _removeButton.Enabled = _arraysListBox.SelectedItem != null;

            if (_arraysListBox.SelectedItem != null)
            {
                // The selected entry is the name string, which is also the key into
                // ArrayDescriptors.
                _itemPropertyGrid.SelectedObject = _sidSpecDocument.ArrayDescriptors[_arraysListBox.SelectedItem];
            }
            else
            {
                _itemPropertyGrid.SelectedObject = null;
            }
        }

        private void _addButton_Click(object sender, System.EventArgs e)
        {
            // Retrieve missing parameters
            var dialog = new ArrayCreationForm(null, new System.Collections.Generic.List<MultiParamArrayElementDescriptor>(), _sidDocument, _sidSpecDocument);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                SpecItemDescriptor arrayDescriptor = dialog.ArrayDescriptor;
                // The new descriptor is stored under its own name, the same key the selection
                // handler uses. The new list entry is not selected, so the grid keeps showing the
                // current selection.
                _sidSpecDocument.ArrayDescriptors.Add(arrayDescriptor.Name, arrayDescriptor);
                _arraysListBox.Items.Add(arrayDescriptor.Name);
            }
            // The dialog is disposed whichever button closed it.
            dialog.Dispose();
        }

        private void _removeButton_Click(object sender, System.EventArgs e)
        {
            Remove();
        }

        private void Remove()
        {
            // The document entry is removed first, while SelectedItem still holds the name.
            // Removing the list item first would change the selection before the key is read.
            _sidSpecDocument.ArrayDescriptors.Remove(_arraysListBox.SelectedItem);
            _arraysListBox.Items.Remove(_arraysListBox.SelectedItem);
        }
        #endregion
        #endregion //Event Handlers

        #region ISite implementation


        IComponent ISite.Component
        {
            get
            {
                // The property grid is reported as the component this site belongs to.
                return _itemPropertyGrid;
            }
        }

        bool ISite.DesignMode
        {
            get
            {
                // Always reports run-time mode.
                return false;
            }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(ISidDocument))
            {
                // Only ISidDocument and SidSpecDocument are served, with the instances given to
                // the constructor; every other type gets null.
                return _sidDocument;
            }
            if (serviceType == typeof(SidSpecDocument))
            {
                return _sidSpecDocument;
            }
            return null;
        }

        IContainer ISite.Container
        {
            get
            {
                return Container;
            }
        }

        string ISite.Name
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }
        #endregion

    }
}
