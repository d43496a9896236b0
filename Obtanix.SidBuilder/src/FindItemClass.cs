/*
 * FindDialog collects a search string. FindItemClass then flattens a tree view's nodes once, in
 * depth-first order, and steps through them looking for nodes whose text contains that string,
 * ignoring case. The constructor runs the first search, and each later FindNext resumes after the
 * last hit without wrapping to the top.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace Obtanix.SidBuilder
{
	/// <summary>
	/// Dialog asking for the text to find.
	/// </summary>
	public class FindDialog : Form
	{
        private System.Windows.Forms.Label _findWhatLabel;
        private System.Windows.Forms.TextBox _findWhatTextBox;
        private System.Windows.Forms.Button _findNextButton;
        private System.Windows.Forms.Button _closeButton;
		private System.ComponentModel.Container _components = null;
	
		public FindDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if(_components != null)
                {
                    _components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
		{
			this._findWhatLabel = new System.Windows.Forms.Label();
			this._findWhatTextBox = new System.Windows.Forms.TextBox();
			this._findNextButton = new System.Windows.Forms.Button();
			this._closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _findWhatLabel
			// 
			this._findWhatLabel.Location = new System.Drawing.Point(15, 15);
			this._findWhatLabel.Name = "_findWhatLabel";
			this._findWhatLabel.Size = new System.Drawing.Size(60, 14);
			this._findWhatLabel.TabIndex = 0;
			this._findWhatLabel.Text = "Find what:";
			// 
			// _findWhatTextBox
			// 
			this._findWhatTextBox.Location = new System.Drawing.Point(80, 12);
			this._findWhatTextBox.Name = "_findWhatTextBox";
			this._findWhatTextBox.Size = new System.Drawing.Size(224, 20);
			this._findWhatTextBox.TabIndex = 1;
			this._findWhatTextBox.Text = string.Empty;
			// 
			// _findNextButton
			// 
			this._findNextButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._findNextButton.Location = new System.Drawing.Point(320, 12);
			this._findNextButton.Name = "_findNextButton";
			this._findNextButton.TabIndex = 2;
			this._findNextButton.Text = "&Find Next";
			// 
			// _closeButton
			// 
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.Location = new System.Drawing.Point(320, 44);
			this._closeButton.Name = "_closeButton";
			this._closeButton.TabIndex = 3;
			this._closeButton.Text = "&Close";
		    // 
			// FindDialog
			// 
			this.AcceptButton = this._findNextButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._closeButton;
			this.ClientSize = new System.Drawing.Size(414, 91);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._findNextButton);
			this.Controls.Add(this._findWhatTextBox);
			this.Controls.Add(this._findWhatLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FindDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FindDialog";
			this.ResumeLayout(false);

		}

		public string GetFindString()
		{
			return _findWhatTextBox.Text;
		}
	}

	public class FindItemClass
	{
		private readonly TreeView _treeView;
		private readonly string _findString;
		private readonly IWin32Window _owner;
		/// <summary>
		/// Snapshot taken at construction, with parents before children; nodes added to the tree
		/// later are not searched.
		/// </summary>
		private ArrayList _allNodes = new ArrayList();
		/// <summary>
		/// Starts at -1 so the first search begins at index 0.
		/// </summary>
		private int _lastFoundIndex = -1;

		public FindItemClass(TreeView treeView, string findString, IWin32Window owner)
		{
			_treeView = treeView;
			AddNodes(_treeView.Nodes);
			_findString = findString.ToLower();
			_owner = owner;
			FindNext();
		}

		private void AddNodes(TreeNodeCollection nodes)
		{
			// Add the nodes to a flat list
			for (int i = 0; i < nodes.Count; i++)
			{
				_allNodes.Add(nodes[i]);
				if (nodes[i].Nodes.Count > 0)
				{
					AddNodes(nodes[i].Nodes);
				}
			}
		}

		public void FindNext()
		{
			_treeView.Focus();
			if (_lastFoundIndex != _allNodes.Count)
			{
				// start looking where we last found something.
				int i = _lastFoundIndex;
				TreeNode treeNode = null;

				// After the last node, the message is shown and _lastFoundIndex is kept, so later
				// calls search the same tail again and show the message again.
				while (i < _allNodes.Count - 1)
				{
					i++;
					treeNode = (TreeNode) _allNodes[i];
					if (treeNode.Text.ToLower().IndexOf(_findString) != -1)
					{
						_lastFoundIndex = i;
						_treeView.SelectedNode = treeNode;
						return;
					}
				}
				// if we didn't find it than we have reached the end;
				MessageBox.Show(_owner, "Find reached the end of the file", "SID Builder", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}
	}
}
