/*
 * A dialog that edits a name-keyed dictionary of SpecItemDescriptors for a function. A tree lists
 * the sid document's parameters, a list box mirrors the dictionary, and a property grid shows the
 * selected entry. Dragging a tree node collects every leaf under it. Dropping converts each leaf
 * into a SpecItemDescriptor, reusing the one the spec document already holds for that name, then
 * adds it to both the list box and the dictionary, and the Delete key removes it from both. The
 * form also acts as the grid's site, answering service requests for the two documents, and it
 * changes the caller's dictionary directly, with no copy and no cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using Obtanix.Utility;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.SidBuilder.Wizard;

namespace Obtanix.SidBuilder.Editors
{
    /// <summary>
    /// Summary description for FunctionParametersEditorForm.
    /// </summary>
    internal class FunctionParametersEditorForm : System.Windows.Forms.Form,
                                                                                IServiceProvider,
                                                                                System.ComponentModel.ISite
    {
        /// <summary>
        /// This is the caller's dictionary, keyed by descriptor name. Every change to it is made
        /// together with the same change to _functionParamsListBox, so the two stay in step.
        /// </summary>
        private IDictionary _descriptors;
        private DelimitedNameTreeView _delimitedNameTreeView;
        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.Label _label2;
        private System.Windows.Forms.Label _label3;
        private System.Windows.Forms.ListBox _functionParamsListBox;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.ImageList _imageList1;
        private System.Windows.Forms.ImageList _treeViewImageList;
        private System.ComponentModel.IContainer _components;
        private PropertyGrid _itemPropertyGrid;
        private SidSpecDocument _sidSpecDocument;
        private ISidDocument _sidDocument;

        public FunctionParametersEditorForm(IDictionary descriptors,
                                                                         ISidDocument sidDocument, 
                                                                         SidSpecDocument sidSpecDocument)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            _descriptors = descriptors;
            _sidSpecDocument = sidSpecDocument;
            _sidDocument = sidDocument;

            // load the items that can be dragged into the function params list box
            foreach ( ParameterDescriptor paramDescriptor in sidDocument.ParameterDescriptors.Values )
            {
                _delimitedNameTreeView.AddNode( paramDescriptor );
            }
            // Existing entries appear in the dictionary's enumeration order, because the list box
            // is not sorted.
            foreach (SpecItemDescriptor specItem in _descriptors.Values)
            {
                _functionParamsListBox.Items.Add(specItem);
            }
            // Making this form the grid's site sends the grid's service requests to GetService
            // below, which supplies the two documents.
            _itemPropertyGrid.Site = this;
        }
   
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null) _components.Dispose();
            } 

            base.Dispose(disposing);
        }  

        #region Windows Form Designer generated code
        // NOTE: The following procedure is required by the Windows Form Designer.
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this._components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FunctionParametersEditorForm));
            this._delimitedNameTreeView = new Obtanix.SidBuilder.DelimitedNameTreeView();
            this._treeViewImageList = new System.Windows.Forms.ImageList(this._components);
            this._label1 = new System.Windows.Forms.Label();
            this._label2 = new System.Windows.Forms.Label();
            this._label3 = new System.Windows.Forms.Label();
            this._functionParamsListBox = new System.Windows.Forms.ListBox();
            this._imageList1 = new System.Windows.Forms.ImageList(this._components);
            this._okButton = new System.Windows.Forms.Button();
            this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // _delimitedNameTreeView
            // 
            this._delimitedNameTreeView.HideSelection = false;
            this._delimitedNameTreeView.ImageIndex = 0;
            this._delimitedNameTreeView.ImageList = this._treeViewImageList;
            this._delimitedNameTreeView.Location = new System.Drawing.Point(7, 53);
            this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
            this._delimitedNameTreeView.PathSeparator = ".";
            this._delimitedNameTreeView.SelectedImageIndex = 0;
            this._delimitedNameTreeView.Size = new System.Drawing.Size(198, 290);
            this._delimitedNameTreeView.Sorted = true;
            this._delimitedNameTreeView.TabIndex = 3;
            this._delimitedNameTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this._delimitedNameTreeView_ItemDrag);
            this._delimitedNameTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._delimitedNameTreeView_MouseDown);
            // 
            // _treeViewImageList
            // 
            this._treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_treeViewImageList.ImageStream")));
            this._treeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
            this._treeViewImageList.Images.SetKeyName(0, "");
            this._treeViewImageList.Images.SetKeyName(1, "");
            this._treeViewImageList.Images.SetKeyName(2, "");
            this._treeViewImageList.Images.SetKeyName(3, "");
            this._treeViewImageList.Images.SetKeyName(4, "");
            this._treeViewImageList.Images.SetKeyName(5, "");
            this._treeViewImageList.Images.SetKeyName(6, "");
            this._treeViewImageList.Images.SetKeyName(7, "");
            this._treeViewImageList.Images.SetKeyName(8, "");
            this._treeViewImageList.Images.SetKeyName(9, "");
            this._treeViewImageList.Images.SetKeyName(10, "");
            this._treeViewImageList.Images.SetKeyName(11, "");
            this._treeViewImageList.Images.SetKeyName(12, "");
            // 
            // _label1
            // 
            this._label1.Location = new System.Drawing.Point(5, 9);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size(366, 16);
            this._label1.TabIndex = 4;
            this._label1.Text = "Drag and drop items into the function parameters list box.";
            // 
            // _label2
            // 
            this._label2.Location = new System.Drawing.Point(9, 33);
            this._label2.Name = "label2";
            this._label2.Size = new System.Drawing.Size(100, 16);
            this._label2.TabIndex = 5;
            this._label2.Text = "Items:";
            // 
            // _label3
            // 
            this._label3.Location = new System.Drawing.Point(217, 33);
            this._label3.Name = "label3";
            this._label3.Size = new System.Drawing.Size(154, 16);
            this._label3.TabIndex = 6;
            this._label3.Text = "Function Parameters:";
            // 
            // _functionParamsListBox
            // 
            this._functionParamsListBox.AllowDrop = true;
            this._functionParamsListBox.Location = new System.Drawing.Point(217, 53);
            this._functionParamsListBox.Name = "_functionParamsListBox";
            this._functionParamsListBox.Size = new System.Drawing.Size(220, 290);
            this._functionParamsListBox.TabIndex = 7;
            this._functionParamsListBox.DragEnter += new System.Windows.Forms.DragEventHandler(this._functionParamsListBox_DragEnter);
            this._functionParamsListBox.DragDrop += new System.Windows.Forms.DragEventHandler(this._functionParamsListBox_DragDrop);
            this._functionParamsListBox.SelectedIndexChanged += new System.EventHandler(this._functionParamsListBox_SelectedIndexChanged);
            this._functionParamsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._functionParamsListBox_KeyDown);
            // 
            // _imageList1
            // 
            this._imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this._imageList1.TransparentColor = System.Drawing.Color.Magenta;
            this._imageList1.Images.SetKeyName(0, "");
            this._imageList1.Images.SetKeyName(1, "");
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(540, 371);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 10;
            this._okButton.Text = "&OK";
            // 
            // _itemPropertyGrid
            // 
            this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this._itemPropertyGrid.Location = new System.Drawing.Point(453, 53);
            this._itemPropertyGrid.Name = "_itemPropertyGrid";
            this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this._itemPropertyGrid.Size = new System.Drawing.Size(175, 292);
            this._itemPropertyGrid.TabIndex = 29;
            // 
            // FunctionParametersEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(644, 406);
            this.Controls.Add(this._itemPropertyGrid);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._functionParamsListBox);
            this.Controls.Add(this._label3);
            this.Controls.Add(this._label2);
            this.Controls.Add(this._label1);
            this.Controls.Add(this._delimitedNameTreeView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FunctionParametersEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Function Parameters";
            this.ResumeLayout(false);

        }
        #endregion
        #region UI Callbacks
        private void _functionParamsListBox_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Copy is offered for the tree's list of parameters, so the tree keeps its nodes after
            // a drop; other data is refused.
            e.Effect = e.Data.GetDataPresent(typeof(ArrayList)) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void _functionParamsListBox_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The data is the list built by _delimitedNameTreeView_ItemDrag, holding the Tag of
            // each leaf under the dragged node. For example, dragging a group with leaves A.X and
            // A.Y drops two descriptors.
            foreach (ParameterDescriptor descriptor in (ArrayList)e.Data.GetData(typeof(ArrayList)))
            {
                SpecItemDescriptor specItemDescriptor;
                // A function parameter the spec document already knows keeps its existing
                // instance, and any other is wrapped in a new descriptor.
                if (_sidSpecDocument.FunctionParameterDescriptors.ContainsKey(descriptor.Name))
                {
                    specItemDescriptor = _sidSpecDocument.FunctionParameterDescriptors[descriptor.Name];
                }
                else
                {
                    specItemDescriptor = new SpecItemDescriptor(descriptor, _sidSpecDocument);
                }
                // Skipping names already present keeps one entry per parameter, so dropping the
                // same group a second time adds nothing.
                if (_descriptors.Contains(specItemDescriptor.Name)) continue;
                _functionParamsListBox.Items.Add(specItemDescriptor);
                _descriptors.Add(specItemDescriptor.Name,specItemDescriptor);
            }
        }
        #endregion
        #region Private Implementation
        /// <summary>
        /// Fills the given array list with all leaf nodes under the given node.
        /// </summary>
        /// <param name="descriptors"></param>
        /// <param name="node"></param>
        private void AddLeafDescriptors(ArrayList descriptors, TreeNode node)
        {
            if (node.Nodes.Count > 0)
            {
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    AddLeafDescriptors(descriptors, node.Nodes[i]);
                }
            }
            else
            {
                descriptors.Add(node.Tag);
            }
        }
        #endregion
        #region UI Callbacks
        private void _delimitedNameTreeView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            ArrayList descriptors = new ArrayList();
            // SelectedNode is the node under the press, set by _delimitedNameTreeView_MouseDown
            // before the drag begins.
            AddLeafDescriptors(descriptors, _delimitedNameTreeView.SelectedNode);
            _delimitedNameTreeView.DoDragDrop(descriptors, DragDropEffects.Move | DragDropEffects.Copy);
        }

        private void _delimitedNameTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            _delimitedNameTreeView.Focus();
            TreeNode node = _delimitedNameTreeView.GetNodeAt(e.X, e.Y);
            if (node == null)
            {
                return;
            }
            // Selecting on the press lets a drag start from any node without an earlier click,
            // since ItemDrag reads SelectedNode.
            _delimitedNameTreeView.SelectedNode = node;
        }

        private void _functionParamsListBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && _functionParamsListBox.SelectedItem != null)
            {
                // The dictionary entry is removed first, while SelectedItem still refers to the
                // item, because removing it from the list box changes the selection.
                _descriptors.Remove(((SpecItemDescriptor)_functionParamsListBox.SelectedItem).Name);
                _functionParamsListBox.Items.Remove(_functionParamsListBox.SelectedItem);
            }
        }

        private void _functionParamsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A null selection, as after a delete, clears the grid.
            _itemPropertyGrid.SelectedObject = _functionParamsListBox.SelectedItem;
        }

        #endregion
        #region ISite Members

        IComponent System.ComponentModel.ISite.Component
        {
            get
            {
                return _itemPropertyGrid;
            }
        }

        bool System.ComponentModel.ISite.DesignMode
        {
            get
            {
                return false;
            }
        }

        object System.IServiceProvider.GetService(Type serviceType)
        {
            // Only the two documents are offered, and any other service type gets null.
            if (serviceType == typeof(ISidDocument))
            {
                return _sidDocument;
            }
            if (serviceType == typeof(SidSpecDocument))
            {
                return _sidSpecDocument;
            }
            return null;
        }

        System.ComponentModel.IContainer System.ComponentModel.ISite.Container
        {
            get
            {
                // This returns the container the form itself is sited in, which is null when the
                // form has no site.
                return this.Container;
            }
        }

        string System.ComponentModel.ISite.Name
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
