/*
 * Runs a modal dialog in which the user builds an ordered list of array element descriptors by
 * dragging parameters from a tree into a list box. The constructor copies the caller's list into a
 * working list and fills the tree from the document's parameter descriptors. The drag, delete and
 * move-up/down handlers keep the working list and the list box items in the same order. On OK, if
 * the name is not already an array in the spec document, the caller's list is cleared and refilled
 * from the working list, so the caller sees the edit through its own list object. Cancel leaves
 * that list untouched.
 */
namespace Obtanix.SidBuilder.Editors
{
  internal class ArrayCreationForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// The caller's list, written only when OK passes the name check.
    /// </summary>
    private System.Collections.Generic.List<Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor> _originalDescriptors;
    /// <summary>
    /// Working copy edited by the dialog, kept item for item in the same order as
    /// _arrayParamsListBox.Items.
    /// </summary>
    private System.Collections.Generic.List<Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor> _descriptors = new System.Collections.Generic.List<Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor>();
    private Obtanix.SidBuilder.Specification.SidSpecDocument _sidSpecDocument;
    private DelimitedNameTreeView _delimitedNameTreeView;
    private System.Windows.Forms.Label _label1;
    private System.Windows.Forms.Label _label3;
    private System.Windows.Forms.ListBox _arrayParamsListBox;
    private System.Windows.Forms.Button _moveUpButton;
    private System.Windows.Forms.Button _moveDownButton;
    private System.Windows.Forms.Button _okButton;
    private System.Windows.Forms.Button _cancelButton;
    private System.Windows.Forms.Label _label4;
    private System.Windows.Forms.TextBox _arrayNameTextBox;
    private System.Windows.Forms.ImageList _imageList1;
    private System.Windows.Forms.ImageList _treeViewImageList;
    private System.ComponentModel.IContainer _components;
    private System.Windows.Forms.Label _label2;
    private System.Windows.Forms.PropertyGrid _itemPropertyGrid;

    public ArrayCreationForm(string arrayName, System.Collections.Generic.List<Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor> descriptors, Obtanix.Sid.ISidDocument sidDocument, Obtanix.SidBuilder.Specification.SidSpecDocument sidSpecDocument)
    {
      this.InitializeComponent();
      this._originalDescriptors = descriptors;
      this._descriptors.AddRange(descriptors);
      this._sidSpecDocument = sidSpecDocument;
      // A given name is shown read-only. With null the user types the name, and OK stays disabled
      // while it is empty.
      if (arrayName != null)
      {
        this._arrayNameTextBox.Text = arrayName;
        this._arrayNameTextBox.Enabled = false;
      }
      // Every parameter of the SID document goes into the tree, with no filtering.
      foreach (Obtanix.Sid.IParameterDescriptor descriptor in sidDocument.ParameterDescriptors.Values)
        this._delimitedNameTreeView.AddNode(descriptor);
      foreach (Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor descriptor in this._descriptors)
        this._arrayParamsListBox.Items.Add(descriptor);
      // Needed because the TextChanged raised by setting the name above ran before the list box
      // was filled.
      this.SetOkButtonEnabled();
    }

    protected override void Dispose(bool disposing)
    {
      if (!this.IsDisposed & disposing && this._components != null)
        this._components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a new read-write array parameter descriptor from the entered name and the working
    /// list each time it is read. The array descriptor and the parameter share one new
    /// ExpressionDescriptor.
    /// </summary>
    public Obtanix.SidBuilder.Specification.Descriptors.SpecItemDescriptor ArrayDescriptor
    {
      get
      {
        Obtanix.SidBuilder.Specification.Descriptors.ExpressionDescriptor expression = new Obtanix.SidBuilder.Specification.Descriptors.ExpressionDescriptor();
        Obtanix.SidBuilder.Specification.Descriptors.MultiParameterArrayDescriptor arrayDescriptor = new Obtanix.SidBuilder.Specification.Descriptors.MultiParameterArrayDescriptor(this._descriptors, expression);
        return new Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayParameterDescriptor(this._arrayNameTextBox.Text, Obtanix.SidBuilder.Specification.AccessType.ReadWrite, arrayDescriptor, 0, 0, null, null, null, null, null, 0U, expression);
      }
    }

    private void InitializeComponent()
    {
      this._components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof (ArrayCreationForm));
      this._treeViewImageList = new System.Windows.Forms.ImageList(this._components);
      this._label1 = new System.Windows.Forms.Label();
      this._label3 = new System.Windows.Forms.Label();
      this._arrayParamsListBox = new System.Windows.Forms.ListBox();
      this._moveUpButton = new System.Windows.Forms.Button();
      this._imageList1 = new System.Windows.Forms.ImageList(this._components);
      this._moveDownButton = new System.Windows.Forms.Button();
      this._okButton = new System.Windows.Forms.Button();
      this._cancelButton = new System.Windows.Forms.Button();
      this._label4 = new System.Windows.Forms.Label();
      this._arrayNameTextBox = new System.Windows.Forms.TextBox();
      this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
      this._delimitedNameTreeView = new DelimitedNameTreeView();
      this._label2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      this._treeViewImageList.ImageStream = (System.Windows.Forms.ImageListStreamer) componentResourceManager.GetObject("_treeViewImageList.ImageStream");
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
      this._label1.Location = new System.Drawing.Point(8, 36);
      this._label1.Name = "label1";
      this._label1.Size = new System.Drawing.Size(259, 16);
      this._label1.TabIndex = 4;
      this._label1.Text = "Drag and drop items into the array list box.";
      this._label3.Location = new System.Drawing.Point(221, 76);
      this._label3.Name = "label3";
      this._label3.Size = new System.Drawing.Size(100, 16);
      this._label3.TabIndex = 6;
      this._label3.Text = "Array Items:";
      this._arrayParamsListBox.AllowDrop = true;
      this._arrayParamsListBox.Location = new System.Drawing.Point(220, 98);
      this._arrayParamsListBox.Name = "_arrayParamsListBox";
      this._arrayParamsListBox.Size = new System.Drawing.Size(220, 264);
      this._arrayParamsListBox.TabIndex = 7;
      this._arrayParamsListBox.SelectedIndexChanged += new System.EventHandler(this._arrayParamsListBox_SelectedIndexChanged);
      this._arrayParamsListBox.DragDrop += new System.Windows.Forms.DragEventHandler(this._arrayParamsListBox_DragDrop);
      this._arrayParamsListBox.DragEnter += new System.Windows.Forms.DragEventHandler(this._arrayParamsListBox_DragEnter);
      this._arrayParamsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._arrayParamsListBox_KeyDown);
      this._moveUpButton.Enabled = false;
      this._moveUpButton.ImageIndex = 1;
      this._moveUpButton.ImageList = this._imageList1;
      this._moveUpButton.Location = new System.Drawing.Point(446, 106);
      this._moveUpButton.Name = "_moveUpButton";
      this._moveUpButton.Size = new System.Drawing.Size(23, 23);
      this._moveUpButton.TabIndex = 8;
      this._moveUpButton.Click += new System.EventHandler(this._moveUpButton_Click);
      this._imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer) componentResourceManager.GetObject("imageList1.ImageStream");
      this._imageList1.TransparentColor = System.Drawing.Color.Magenta;
      this._imageList1.Images.SetKeyName(0, "");
      this._imageList1.Images.SetKeyName(1, "");
      this._moveDownButton.Enabled = false;
      this._moveDownButton.ImageIndex = 0;
      this._moveDownButton.ImageList = this._imageList1;
      this._moveDownButton.Location = new System.Drawing.Point(446, 138);
      this._moveDownButton.Name = "_moveDownButton";
      this._moveDownButton.Size = new System.Drawing.Size(23, 23);
      this._moveDownButton.TabIndex = 9;
      this._moveDownButton.Click += new System.EventHandler(this._moveDownButton_Click);
      this._okButton.Location = new System.Drawing.Point(476, 388);
      this._okButton.Name = "_okButton";
      this._okButton.Size = new System.Drawing.Size(75, 23);
      this._okButton.TabIndex = 10;
      this._okButton.Text = "&OK";
      this._okButton.Click += new System.EventHandler(this._okButton_Click);
      this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._cancelButton.Location = new System.Drawing.Point(564, 388);
      this._cancelButton.Name = "_cancelButton";
      this._cancelButton.Size = new System.Drawing.Size(75, 23);
      this._cancelButton.TabIndex = 11;
      this._cancelButton.Text = "&Cancel";
      this._label4.Location = new System.Drawing.Point(12, 12);
      this._label4.Name = "label4";
      this._label4.Size = new System.Drawing.Size(72, 16);
      this._label4.TabIndex = 12;
      this._label4.Text = "Array Name:";
      this._arrayNameTextBox.Location = new System.Drawing.Point(88, 10);
      this._arrayNameTextBox.Name = "_arrayNameTextBox";
      this._arrayNameTextBox.Size = new System.Drawing.Size(440, 20);
      this._arrayNameTextBox.TabIndex = 13;
      this._arrayNameTextBox.TextChanged += new System.EventHandler(this._arrayNameTextBox_TextChanged);
      this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
      this._itemPropertyGrid.Location = new System.Drawing.Point(484, 76);
      this._itemPropertyGrid.Name = "_itemPropertyGrid";
      this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
      this._itemPropertyGrid.Size = new System.Drawing.Size(175, 292);
      this._itemPropertyGrid.TabIndex = 29;
      this._delimitedNameTreeView.HideSelection = false;
      this._delimitedNameTreeView.Location = new System.Drawing.Point(11, 98);
      this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
      this._delimitedNameTreeView.PathSeparator = ".";
      this._delimitedNameTreeView.SelectedNodes = (System.Collections.Generic.List<System.Windows.Forms.TreeNode>) componentResourceManager.GetObject("_delimitedNameTreeView.SelectedNodes");
      this._delimitedNameTreeView.Size = new System.Drawing.Size(189, 264);
      this._delimitedNameTreeView.Sorted = true;
      this._delimitedNameTreeView.TabIndex = 3;
      this._delimitedNameTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._delimitedNameTreeView_MouseDown);
      this._delimitedNameTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this._delimitedNameTreeView_ItemDrag);
      this._label2.Location = new System.Drawing.Point(12, 76);
      this._label2.Name = "label2";
      this._label2.Size = new System.Drawing.Size(100, 16);
      this._label2.TabIndex = 30;
      this._label2.Text = "Items:";
      this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(670, 427);
      this.Controls.Add(this._label2);
      this.Controls.Add(this._delimitedNameTreeView);
      this.Controls.Add(this._itemPropertyGrid);
      this.Controls.Add(this._arrayNameTextBox);
      this.Controls.Add(this._label4);
      this.Controls.Add(this._cancelButton);
      this.Controls.Add(this._okButton);
      this.Controls.Add(this._moveDownButton);
      this.Controls.Add(this._moveUpButton);
      this.Controls.Add(this._arrayParamsListBox);
      this.Controls.Add(this._label3);
      this.Controls.Add(this._label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = nameof (ArrayCreationForm);
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Create Array";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Only drags carrying an ArrayList, like the one built by the tree's ItemDrag handler, are
    /// accepted, and only as a copy.
    /// </summary>
    private void _arrayParamsListBox_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) => e.Effect = e.Data.GetDataPresent(typeof (System.Collections.ArrayList)) ? System.Windows.Forms.DragDropEffects.Copy : System.Windows.Forms.DragDropEffects.None;

    /// <summary>
    /// Each dropped parameter becomes a new element descriptor appended at the end, so dropping a
    /// branch adds all its leaves in tree order. Dropping the same parameter twice adds it twice.
    /// </summary>
    private void _arrayParamsListBox_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      foreach (Obtanix.Sid.Descriptors.ParameterDescriptor descriptor in (System.Collections.ArrayList) e.Data.GetData(typeof (System.Collections.ArrayList)))
      {
        Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor arrayElementDescriptor = new Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor(descriptor.Name, descriptor.CommunicationProperties, descriptor.NonVolatileGroupId, descriptor.DataTypeDescriptor);
        this._arrayParamsListBox.Items.Add(arrayElementDescriptor);
        this._descriptors.Add(arrayElementDescriptor);
      }
      this.SetOkButtonEnabled();
    }

    private void _arrayNameTextBox_TextChanged(object sender, System.EventArgs e) => this.SetOkButtonEnabled();

    /// <summary>
    /// OK needs a non-empty name and at least two items. With one item, Count 1 &gt; 1 is false, so
    /// the button stays disabled.
    /// </summary>
    private void SetOkButtonEnabled() => this._okButton.Enabled = this._arrayNameTextBox.Text.Length > 0 && this._arrayParamsListBox.Items.Count > 1;

    /// <summary>
    /// Collects the Tags of the leaf nodes under node depth-first, in child order. A leaf passed in
    /// yields only its own Tag.
    /// </summary>
    private void AddLeafDescriptors(System.Collections.ArrayList descriptors, System.Windows.Forms.TreeNode node)
    {
      if (node.Nodes.Count <= 0)
      {
        descriptors.Add(node.Tag);
      }
      else
      {
        for (int index = 0; index < node.Nodes.Count; ++index)
          this.AddLeafDescriptors(descriptors, node.Nodes[index]);
      }
    }

    /// <summary>
    /// Drags the tree's SelectedNode rather than e.Item. The MouseDown handler first selects the
    /// node under the pointer, so the two match.
    /// </summary>
    private void _delimitedNameTreeView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
    {
      System.Collections.ArrayList descriptors = new System.Collections.ArrayList();
      this.AddLeafDescriptors(descriptors, this._delimitedNameTreeView.SelectedNode);
      this._delimitedNameTreeView.DoDragDrop(descriptors, System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move);
    }

    /// <summary>
    /// Selects the node under the pointer when the mouse is pressed, so that ItemDrag drags that
    /// node. A press on empty space keeps the old selection.
    /// </summary>
    private void _delimitedNameTreeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      this._delimitedNameTreeView.Focus();
      System.Windows.Forms.TreeNode nodeAt = this._delimitedNameTreeView.GetNodeAt(e.X, e.Y);
      if (nodeAt == null)
        return;
      this._delimitedNameTreeView.SelectedNode = nodeAt;
    }

    /// <summary>
    /// Up is enabled from the second item onward, and down up to the next-to-last item. With no
    /// selection (index -1) both are off. The grid shows the selected element for editing.
    /// </summary>
    private void _arrayParamsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      this._moveUpButton.Enabled = this._arrayParamsListBox.SelectedIndex > 0;
      this._moveDownButton.Enabled = this._arrayParamsListBox.SelectedIndex >= 0 && this._arrayParamsListBox.SelectedIndex < this._arrayParamsListBox.Items.Count - 1;
      this._itemPropertyGrid.SelectedObject = this._arrayParamsListBox.SelectedItem;
    }

    private void _moveUpButton_Click(object sender, System.EventArgs e) => this.MoveSelectedArray(-1);

    private void _moveDownButton_Click(object sender, System.EventArgs e) => this.MoveSelectedArray(1);

    /// <summary>
    /// Removes the selected item from both lists, reinserts it offset places away and reselects it.
    /// For example, index 2 with offset -1 puts it back at index 1. The button enabling above keeps
    /// that target index in range.
    /// </summary>
    private void MoveSelectedArray(int offset)
    {
      Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor selectedItem = (Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor) this._arrayParamsListBox.SelectedItem;
      int index = this._arrayParamsListBox.SelectedIndex + offset;
      this._descriptors.Remove(selectedItem);
      this._arrayParamsListBox.Items.Remove(selectedItem);
      this._arrayParamsListBox.Items.Insert(index, selectedItem);
      this._descriptors.Insert(index, selectedItem);
      this._arrayParamsListBox.SelectedIndex = index;
    }

    /// <summary>
    /// Delete removes the selected item from both the working list and the list box, then rechecks
    /// whether OK is allowed.
    /// </summary>
    private void _arrayParamsListBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if (e.KeyCode != System.Windows.Forms.Keys.Delete)
        return;
      this._descriptors.Remove((Obtanix.SidBuilder.Specification.Descriptors.MultiParamArrayElementDescriptor) this._arrayParamsListBox.SelectedItem);
      this._arrayParamsListBox.Items.Remove(this._arrayParamsListBox.SelectedItem);
      this.SetOkButtonEnabled();
    }

    /// <summary>
    /// A name clash with an existing array shows a message and keeps the dialog open. Otherwise the
    /// caller's list is refilled in the new order before the form closes with OK.
    /// </summary>
    private void _okButton_Click(object sender, System.EventArgs e)
    {
      if (this._sidSpecDocument.ArrayDescriptors.Contains(new Obtanix.Sid.Descriptors.ParameterName(this._arrayNameTextBox.Text)))
      {
        System.Windows.Forms.MessageBox.Show(this, "Array name already exists.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
      }
      else
      {
        this._originalDescriptors.Clear();
        this._originalDescriptors.AddRange(this._descriptors);
        this.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.Close();
      }
    }
  }
}
