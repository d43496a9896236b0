/*
 * Modal picker that shows, as a tree, the SID document's parameters that pass a filter, and closes
 * as soon as a leaf is clicked. The tree is filled when the form is shown, between BeginUpdate and
 * EndUpdate and under a wait cursor. An exception while filling is written to Trace and leaves a
 * partial tree. Clicking a leaf records it, sets DialogResult to OK and closes the form, while
 * clicks on branches are ignored. Afterwards ParameterName reads the clicked node, or the tree's
 * selection if there is none, and returns null unless its Tag is a ParameterDescriptor.
 */
namespace Obtanix.SidBuilder.EventStatusDefinition
{
  internal class ParameterSelectionForm : System.Windows.Forms.Form
  {
    private Obtanix.Sid.ISidDocument _sidDocument;
    private IParameterDescriptorFilter _filter;
    private System.ComponentModel.IContainer components;
    private DelimitedNameTreeView _treeView;
    private System.Windows.Forms.Button _cancelButton;
    private System.Windows.Forms.Label _selectLabel;
    // The leaf that closed the dialog: Mono's TreeView no longer reports its SelectedNode once the
    // closed dialog's handle is gone.
    private System.Windows.Forms.TreeNode _clickedNode;

    public ParameterSelectionForm(IParameterDescriptorFilter filter, Obtanix.Sid.ISidDocument sidDocument)
    {
      this._filter = filter;
      this._sidDocument = sidDocument;
      InitializeComponent();
      // InitializeComponent must run before this line because it creates the label; the text names
      // the filter's descriptor type.
      this._selectLabel.Text = string.Format("Select from the following list of {0} parameters:", this._filter.DescriptorTypeString);
    }

    public Obtanix.Sid.Descriptors.ParameterName ParameterName
    {
      get
      {
        System.Windows.Forms.TreeNode node = this._clickedNode ?? this._treeView.SelectedNode;
        if (node == null || !(node.Tag is Obtanix.Sid.Descriptors.ParameterDescriptor))
          return null;
        return ((Obtanix.Sid.Descriptors.ParameterDescriptor) node.Tag).Name;
      }
    }

    private void ParameterSelectionForm_Shown(object sender, System.EventArgs e)
    {
      this.FillTree();
    }

    private void FillTree()
    {
      // The click handler is attached here and detached on the first leaf click, so the close
      // sequence runs once.
      this._treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeViewNodeClicked);
      try
      {
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        this._treeView.BeginUpdate();
        foreach (Obtanix.Sid.Descriptors.ParameterDescriptor parameterDescriptor in this._sidDocument.ParameterDescriptors.Values)
        {
          if (this._filter.Allows(parameterDescriptor))
            this._treeView.AddNode(parameterDescriptor);
        }
        // Sorts once, after all nodes are added.
        this._treeView.Sort();
      }
      catch (System.Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(ex);
      }
      finally
      {
        this._treeView.EndUpdate();
        this.Cursor = System.Windows.Forms.Cursors.Default;
      }
    }

    private void TreeViewNodeClicked(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
    {
      DelimitedNameTreeView delimitedNameTreeView = (DelimitedNameTreeView) sender;
      // A node with children is a branch; only a childless node ends the selection.
      if (e.Node.Nodes.Count != 0)
        return;
      delimitedNameTreeView.NodeMouseClick -= new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeViewNodeClicked);
      delimitedNameTreeView.SelectedNode = e.Node;
      this._clickedNode = e.Node;
      this.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
       this.components = new System.ComponentModel.Container();
       System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterSelectionForm));
       this._cancelButton = new System.Windows.Forms.Button();
       this._selectLabel = new System.Windows.Forms.Label();
       this._treeView = new DelimitedNameTreeView();
       this.SuspendLayout();
       this._cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
       this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
       this._cancelButton.Location = new System.Drawing.Point(274, 270);
       this._cancelButton.Name = "_cancelButton";
       this._cancelButton.Size = new System.Drawing.Size(75, 23);
       this._cancelButton.TabIndex = 2;
       this._cancelButton.Text = "&Cancel";
       this._cancelButton.UseVisualStyleBackColor = true;
       this._selectLabel.AutoSize = true;
       this._selectLabel.Location = new System.Drawing.Point(12, 9);
       this._selectLabel.Name = "_selectLabel";
       this._selectLabel.Size = new System.Drawing.Size(242, 13);
       this._selectLabel.TabIndex = 3;
       this._selectLabel.Text = "Select from the following list of <type> parameters:";
       this._treeView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
       this._treeView.ImageIndex = 0;
       this._treeView.Location = new System.Drawing.Point(12, 35);
       this._treeView.Name = "_treeView";
       this._treeView.SelectedImageIndex = 0;
       this._treeView.SelectedNodes = (System.Collections.Generic.List<System.Windows.Forms.TreeNode>) resources.GetObject("_treeView.SelectedNodes");
       this._treeView.Size = new System.Drawing.Size(337, 228);
       this._treeView.TabIndex = 0;
       this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
       this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
       this.CancelButton = this._cancelButton;
       this.ClientSize = new System.Drawing.Size(361, 305);
       this.ControlBox = false;
       this.Controls.Add(this._selectLabel);
       this.Controls.Add(this._cancelButton);
       this.Controls.Add(this._treeView);
       this.MaximizeBox = false;
       this.MinimizeBox = false;
       this.Name = "ParameterSelectionForm";
       this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
       this.Text = "Select A Parameter";
       this.Shown += new System.EventHandler(this.ParameterSelectionForm_Shown);
       this.ResumeLayout(false);
       this.PerformLayout();
    }
  }
}
