/*
 * Keeps a folder node of round-gauge reference lines in step with its RoundGaugePanelDescriptor.
 * New lines get the gauge's device name and are recorded as undo operations on the parent node
 * before the model changes. Deletions record the line's index before the base removes it. The
 * descriptor's ChildrenOrderChanged event drives reordering of the tree children, so the
 * subscription made in the constructor must be undone in Dispose.
 */
using System;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class RoundGaugeChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
	{
        private readonly RoundGaugePanelDescriptor _roundGaugePanelDescriptor;
        private readonly ToolKitSelectionService _toolKitSelectionService;

		public RoundGaugeChildCollectionTreeNode(RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType, ToolKitSelectionService selectionService) 
            : base(roundGaugePanelDescriptor, parent, nodeName, childNodeType) 
        {
            _roundGaugePanelDescriptor = roundGaugePanelDescriptor;
            _roundGaugePanelDescriptor.ChildrenOrderChanged += RoundGaugePanelDescriptorChildrenOrderChanged;
            _toolKitSelectionService = selectionService;
		}

		public override void Dispose()
		{
			base.Dispose();
			_roundGaugePanelDescriptor.ChildrenOrderChanged -= RoundGaugePanelDescriptorChildrenOrderChanged;
		}

		public override void CreateNewSubItem()
		{
            // The undo record goes on Parent before AddChild. With no Parent the line is still
            // added, but no undo entry exists.
            ReferenceLine referenceLine = new ReferenceLine();
            referenceLine.DeviceName = _roundGaugePanelDescriptor.DeviceName;
            Parent?.AddChangeOperation(new AddOperation("Add reference line", _roundGaugePanelDescriptor, referenceLine));
            _roundGaugePanelDescriptor.AddChild(referenceLine);
		}

		public override void Delete(ToolTreeNode node)
		{
            ToolGraphTreeNode toolGraphTreeNode = node as ToolGraphTreeNode;
            if (toolGraphTreeNode != null)
            {
                // The index is read here, before base.Delete removes the line, so undo can put it
                // back at the same position.
                Parent?.AddChangeOperation(new RemoveOperation("Remove reference line", _roundGaugePanelDescriptor, toolGraphTreeNode.GraphNode, _roundGaugePanelDescriptor.IndexOf(toolGraphTreeNode.GraphNode)));
            }
            base.Delete(node);
		}

		private void RoundGaugePanelDescriptorChildrenOrderChanged()
		{
			// Walks the reference lines in model order and moves each matching tree node to the
			// next visual slot. Example: model [B, A], tree [A, B]: B is at 1 and moves to 0,
			// giving [B, A]; A is then already at 1. Lines with no tree node are skipped without
			// advancing visualIndex.
			int visualIndex = 0;
			foreach (var graphNode in _roundGaugePanelDescriptor.ReferenceLines)
			{
				ToolGraphTreeNode childTreeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(deviceTreeNode => ((ToolGraphTreeNode)deviceTreeNode).GraphNode == graphNode);
				if (childTreeNode == null)
				{
					continue;
				}			
				ChildNodes.Move(ChildNodes.IndexOf(childTreeNode), visualIndex);
				++visualIndex;
			}
		}

		protected override void OnSelectionChanged()
		{
			base.OnSelectionChanged();
            if (IsSelected)
            {
                _toolKitSelectionService.Select(this);
            }
            else
            {
                _toolKitSelectionService.Deselect(this);
            }
		}
	}
}
