namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	/// <summary>
	/// A tree node for to temporarily populate the child nodes, until they can be populated when this node is expanded.
	/// </summary>
	public class DummyTreeNode : ToolTreeNode
	{
		public DummyTreeNode(ToolTreeNode parent)
			: base(() => string.Empty, null, parent)
		{
		}

		protected override void OnSelectionChanged()
		{
		}
	}
}
