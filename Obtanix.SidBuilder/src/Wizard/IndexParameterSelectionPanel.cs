/*
 * Offers two tabs for choosing an index parameter: a tree of the ISidDocument's parameter
 * descriptors and a tree of the SidSpecDocument's computed parameter descriptors, both filled in
 * the constructor. Picking a node in either tree clears the other tree's selection, so only the
 * latest pick stays selected. The registered ParamSelectionDelegate is told whether the current
 * pick is usable, and SelectedParameter turns that pick into a SpecItemDescriptor for the caller.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;

namespace Obtanix.SidBuilder.Wizard {
	internal class IndexParameterSelectionPanel : UserControl {
        /// <summary>
        /// This delegate is specified to any parameter selection changed events.
        /// </summary>
        public delegate void ParamSelectionDelegate(bool enabled);
        /// <summary>
        /// The trees are filled after InitializeComponent has created them; computed nodes are
        /// added with the descriptor's Name, available ones from the descriptor alone.
        /// </summary>
        public IndexParameterSelectionPanel(ISidDocument sidDocument, SidSpecDocument sidSpecDocument) {
            InitializeComponent();

            _sidDocument = sidDocument;
           _sidSpecDocument = sidSpecDocument;

            _paramsTreeView.Nodes.Clear();
            foreach(IParameterDescriptor descriptor in _sidDocument.ParameterDescriptors.Values) {
                _paramsTreeView.AddNode(descriptor);
            }

            _computedParameterTreeView.Nodes.Clear();
            foreach (SpecItemDescriptor descriptor in _sidSpecDocument.ComputedParamDescriptors.Values) {
                _computedParameterTreeView.AddNode(descriptor, descriptor.Name);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(!IsDisposed & disposing) {
                if(_components != null) {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        public ParamSelectionDelegate ParamSelectionEventHandler {
            get { return _paramSelectionDelegate; }
            set { _paramSelectionDelegate = value; }
        }

        /// <summary>
        /// Checks the available tree first, so a computed pick is returned only when the available
        /// tree has nothing selected, which the AfterSelect handlers ensure by clearing the
        /// opposite tree. Each read builds a new SpecItemDescriptor: either from a
        /// ParameterDescriptor together with the spec document, or from the computed node's
        /// descriptor. Returns null when neither tree has a selection.
        /// </summary>
        public SpecItemDescriptor SelectedParameter {
            get {
                if (_paramsTreeView.SelectedNode != null) {
                    return new SpecItemDescriptor((ParameterDescriptor)_paramsTreeView.SelectedNode.Tag, _sidSpecDocument);
                }

                if (_computedParameterTreeView.SelectedNode != null) {
                    return new SpecItemDescriptor((SpecItemDescriptor) _computedParameterTreeView.SelectedNode.Tag);
                }
                return null;
            }
        }
        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            _components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IndexParameterSelectionPanel));
            _treeViewImageList = new ImageList(_components);
            _tabControl1 = new TabControl();
            _availableParameters = new TabPage();
            _paramsTreeView = new DelimitedNameTreeView();
            _computedParameters = new TabPage();
            _computedParameterTreeView = new SidSpecDelimitedNameTreeView();
            _tabControl1.SuspendLayout();
            _availableParameters.SuspendLayout();
            _computedParameters.SuspendLayout();
            SuspendLayout();
            // 
            // _treeViewImageList
            // 
            _treeViewImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("_treeViewImageList.ImageStream")));
            _treeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
            _treeViewImageList.Images.SetKeyName(0, "");
            _treeViewImageList.Images.SetKeyName(1, "");
            _treeViewImageList.Images.SetKeyName(2, "");
            _treeViewImageList.Images.SetKeyName(3, "");
            _treeViewImageList.Images.SetKeyName(4, "");
            _treeViewImageList.Images.SetKeyName(5, "");
            _treeViewImageList.Images.SetKeyName(6, "");
            _treeViewImageList.Images.SetKeyName(7, "");
            _treeViewImageList.Images.SetKeyName(8, "");
            _treeViewImageList.Images.SetKeyName(9, "");
            _treeViewImageList.Images.SetKeyName(10, "");
            _treeViewImageList.Images.SetKeyName(11, "");
            _treeViewImageList.Images.SetKeyName(12, "");
            // 
            // _tabControl1
            // 
            _tabControl1.Controls.Add(_availableParameters);
            _tabControl1.Controls.Add(_computedParameters);
            _tabControl1.Location = new System.Drawing.Point(3, 3);
            _tabControl1.Name = "tabControl1";
            _tabControl1.SelectedIndex = 0;
            _tabControl1.Size = new System.Drawing.Size(343, 232);
            _tabControl1.TabIndex = 2;
            _tabControl1.SelectedIndexChanged += new System.EventHandler(_tabControl1_SelectedIndexChanged);
            // 
            // _availableParameters
            // 
            _availableParameters.Controls.Add(_paramsTreeView);
            _availableParameters.Location = new System.Drawing.Point(4, 22);
            _availableParameters.Name = "_availableParameters";
            _availableParameters.Padding = new System.Windows.Forms.Padding(3);
            _availableParameters.Size = new System.Drawing.Size(335, 206);
            _availableParameters.TabIndex = 0;
            _availableParameters.Text = "Available Parameters";
            _availableParameters.UseVisualStyleBackColor = true;
            // 
            // _paramsTreeView
            // 
            _paramsTreeView.Anchor = AnchorStyles.None;
            _paramsTreeView.ImageIndex = 0;
            _paramsTreeView.ImageList = _treeViewImageList;
            _paramsTreeView.Location = new System.Drawing.Point(3, 3);
            _paramsTreeView.Name = "_paramsTreeView";
            _paramsTreeView.PathSeparator = ".";
            _paramsTreeView.SelectedImageIndex = 0;
            _paramsTreeView.SelectedNodes = (System.Collections.Generic.List<TreeNode>)resources.GetObject("_paramsTreeView.SelectedNodes");
            _paramsTreeView.Size = new System.Drawing.Size(329, 200);
            _paramsTreeView.Sorted = true;
            _paramsTreeView.TabIndex = 1;
            _paramsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(_paramsTreeView_AfterSelect);
            // 
            // _computedParameters
            // 
            _computedParameters.Controls.Add(_computedParameterTreeView);
            _computedParameters.Location = new System.Drawing.Point(4, 22);
            _computedParameters.Name = "_computedParameters";
            _computedParameters.Padding = new System.Windows.Forms.Padding(3);
            _computedParameters.Size = new System.Drawing.Size(335, 206);
            _computedParameters.TabIndex = 1;
            _computedParameters.Text = "Computed";
            _computedParameters.UseVisualStyleBackColor = true;
            // 
            // _computedParameterTreeView
            // 
            _computedParameterTreeView.Anchor = AnchorStyles.None;
            _computedParameterTreeView.ImageIndex = 0;
            _computedParameterTreeView.Location = new System.Drawing.Point(3, 3);
            _computedParameterTreeView.Name = "_computedParameterTreeView";
            _computedParameterTreeView.PathSeparator = ".";
            _computedParameterTreeView.SelectedImageIndex = 0;
            _computedParameterTreeView.SelectedNodes = (System.Collections.Generic.List<TreeNode>)resources.GetObject("_computedParameterTreeView.SelectedNodes");
            _computedParameterTreeView.Size = new System.Drawing.Size(329, 200);
            _computedParameterTreeView.Sorted = true;
            _computedParameterTreeView.TabIndex = 2;
            _computedParameterTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(_computedTreeView_AfterSelect);
            // 
            // IndexParameterSelectionPanel
            // 
            Controls.Add(_tabControl1);
            Name = "IndexParameterSelectionPanel";
            Size = new System.Drawing.Size(360, 264);
            _tabControl1.ResumeLayout(false);
            _availableParameters.ResumeLayout(false);
            _computedParameters.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// This event is triggered when the selected index in the available params tree view changes.
        /// </summary>
        void _paramsTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
            // Passes true only when the selected node's tag is a ParameterDescriptor; nodes with
            // no such tag report false.
            _paramSelectionDelegate?.Invoke(_paramSelectionDelegate != null && _paramsTreeView.SelectedNode != null && _paramsTreeView.SelectedNode.Tag != null && _paramsTreeView.SelectedNode.Tag is ParameterDescriptor);

            // Clearing the computed tree means switching to the Computed tab reports false until a
            // computed node is picked again.
            _computedParameterTreeView.SelectedNode = null;
        }

        /// <summary>
        /// This event is triggered when the selected index in the computed params tree view changes.
        /// </summary>
        void _computedTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
            _paramSelectionDelegate?.Invoke(_paramSelectionDelegate != null && _computedParameterTreeView.SelectedNode != null && _computedParameterTreeView.SelectedNode.Tag != null && _computedParameterTreeView.SelectedNode.Tag is SpecItemDescriptor);

            // SelectedParameter checks the available tree first, so that tree must be cleared for
            // this computed pick to be returned.
            _paramsTreeView.SelectedNode = null;
        }

        /// <summary>
        /// This event is triggered when the tab index in the control changes.
        /// </summary>
        void _tabControl1_SelectedIndexChanged(object sender, EventArgs e) {
            // Index 0 is the Available Parameters tab. The listener is told whether the tree on
            // the newly shown tab holds a usable selection; for example, the Computed tab reports
            // false right after a pick in the other tree.
            if (_tabControl1.SelectedIndex == 0) {
                _paramSelectionDelegate?.Invoke(_paramSelectionDelegate != null && _paramsTreeView.SelectedNode != null && _paramsTreeView.SelectedNode.Tag != null && _paramsTreeView.SelectedNode.Tag is ParameterDescriptor);
                return;
            }

            _paramSelectionDelegate?.Invoke(_paramSelectionDelegate != null && _computedParameterTreeView.SelectedNode != null && _computedParameterTreeView.SelectedNode.Tag != null && _computedParameterTreeView.SelectedNode.Tag is SpecItemDescriptor);
        }

        private ParamSelectionDelegate _paramSelectionDelegate;
        private ISidDocument _sidDocument; 
        private SidSpecDocument _sidSpecDocument;
        private IContainer _components;
        private DelimitedNameTreeView _paramsTreeView;
        private TabControl _tabControl1;
        private TabPage _availableParameters;
        private TabPage _computedParameters;
        private SidSpecDelimitedNameTreeView _computedParameterTreeView;
        private ImageList _treeViewImageList;
    }
}
