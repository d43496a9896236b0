/*
 * A dialog that lets the user pick one parameter from the sid document's parameter tree and hands
 * it back as a SpecItemDescriptor. The constructor fills the tree and, when a descriptor is passed
 * in, preselects its node. Each mouse press on a parameter node then replaces the choice, reusing
 * the descriptor the spec document already holds under that name or wrapping a new one. OK stays
 * disabled until something is chosen, and the caller reads ParameterDescriptor after the dialog
 * closes.
 */
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;

namespace Obtanix.SidBuilder.Editors
{
   /// <summary>
   /// Summary description for FunctionEditorForm.
   /// </summary>
   internal class FunctionEditorForm : System.Windows.Forms.Form
   {
      private DelimitedNameTreeView _delimitedNameTreeView;
      /// <summary>
      /// Holds the current choice. It starts as the descriptor given to the constructor and is
      /// replaced on each click on a parameter node.
      /// </summary>
      private SpecItemDescriptor _parameterDescriptor;
      private System.Windows.Forms.Button _okButton;
      private System.Windows.Forms.ImageList _treeViewImageList;
      /// <summary>
      /// Looked up by name, so a parameter already converted for the spec document is reused and
      /// not wrapped a second time.
      /// </summary>
      private SidSpecDocument _sidSpecDocument;
      private System.ComponentModel.IContainer _components;

      public FunctionEditorForm(SpecItemDescriptor parameterDescriptor,
                                ISidDocument sidDocument, 
                                SidSpecDocument sidSpecDocument)
      {
         //
         // Required for Windows Form Designer support
         //
         InitializeComponent();

         _parameterDescriptor = parameterDescriptor;
          _sidSpecDocument = sidSpecDocument;

         // load the parameters into the delimited name tree view.
         foreach ( ParameterDescriptor paramDescriptor in sidDocument.ParameterDescriptors.Values )
         {
             _delimitedNameTreeView.AddNode( paramDescriptor );
         }
          // An existing choice is already a valid result, so its node is highlighted and OK is
          // enabled. With null, OK stays disabled as InitializeComponent left it.
          if ( _parameterDescriptor != null)
          {
              _delimitedNameTreeView.SelectNode(sidDocument.ParameterDescriptors[_parameterDescriptor.Name]);
              _okButton.Enabled = true;
          }
      }
   
      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         // _components owns the image list, so it is released only on an explicit Dispose and not
         // from the finalizer path.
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
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FunctionEditorForm));
         this._treeViewImageList = new System.Windows.Forms.ImageList(this._components);
         this._okButton = new System.Windows.Forms.Button();
         this._delimitedNameTreeView = new Obtanix.SidBuilder.DelimitedNameTreeView();
         this.SuspendLayout();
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
         // _okButton
         // 
         this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
         this._okButton.Enabled = false;
         this._okButton.Location = new System.Drawing.Point(128, 312);
         this._okButton.Name = "_okButton";
         this._okButton.Size = new System.Drawing.Size(75, 23);
         this._okButton.TabIndex = 10;
         this._okButton.Text = "&OK";
         // 
         // _delimitedNameTreeView
         // 
         this._delimitedNameTreeView.HideSelection = false;
         this._delimitedNameTreeView.ImageIndex = 0;
         this._delimitedNameTreeView.ImageList = this._treeViewImageList;
         this._delimitedNameTreeView.Location = new System.Drawing.Point(8, 8);
         this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
         this._delimitedNameTreeView.PathSeparator = ".";
         this._delimitedNameTreeView.SelectedImageIndex = 0;
         this._delimitedNameTreeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_delimitedNameTreeView.SelectedNodes")));
         this._delimitedNameTreeView.Size = new System.Drawing.Size(324, 290);
         this._delimitedNameTreeView.Sorted = true;
         this._delimitedNameTreeView.TabIndex = 3;
         this._delimitedNameTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._delimitedNameTreeView_MouseDown);
         // 
         // FunctionEditorForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(342, 343);
         this.Controls.Add(this._okButton);
         this.Controls.Add(this._delimitedNameTreeView);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "FunctionEditorForm";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Select Function Parameter";
         this.ResumeLayout(false);

      }
      #endregion
      #region Properties

        /// <summary>
        /// This is null when the dialog was opened without a descriptor and no parameter node was
        /// clicked.
        /// </summary>
        public SpecItemDescriptor ParameterDescriptor
        {
            get
            {
                return _parameterDescriptor;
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
        private void _delimitedNameTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            _delimitedNameTreeView.Focus();
            TreeNode node = _delimitedNameTreeView.GetNodeAt(e.X, e.Y);
            // Clicks on empty space, or on grouping nodes whose Tag is not a ParameterDescriptor,
            // leave the previous choice and the OK state unchanged.
            if (node == null
                || !(node.Tag is ParameterDescriptor))
            {
                // the node may be of the wrong type or nonexistant
                return;
            }
            ParameterDescriptor parameterDescriptor = (ParameterDescriptor)node.Tag;
            // check to see if the parameter has already been copied to the sid specification document.
            // This will be the case if the user has placed it as part of another function parameter in
            // another function (editor form not shown) or on the function parameter form (editor form not shown).
            if (_sidSpecDocument.ParameterDescriptors.ContainsKey(parameterDescriptor.Name))
            {
                // The result is the very object the spec document already holds under that name.
                _parameterDescriptor = _sidSpecDocument.ParameterDescriptors[parameterDescriptor.Name];
            }
            else
            {
                // transform the selected parameter into a function parameter
                _parameterDescriptor = new SpecItemDescriptor(parameterDescriptor, _sidSpecDocument);
            }
            // The node is selected here on the press, so the highlight matches the descriptor just
            // stored.
            _delimitedNameTreeView.SelectedNode = node;
            _okButton.Enabled = true;
        }
        #endregion

    }
}
