/*
 * Tree node for a round gauge whose children are folder nodes holding the gauge's graph children.
 * Move and create commands are answered by the parent when the gauge itself is selected. Otherwise
 * they are answered from the selected grandchildren inside those folders.
 */
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    public class RoundGaugeTreeNode : ToolGraphTreeNode
    {
        private readonly RoundGaugePanelDescriptor _roundGaugePanelDescriptor;

        public RoundGaugeTreeNode(ToolTreeFactory toolTreeFactory, RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, new VisualAttributes(roundGaugePanelDescriptor), roundGaugePanelDescriptor, parent, selectionService, userInteraction)
        {
            _roundGaugePanelDescriptor = roundGaugePanelDescriptor;
        }

        /// <summary>
        /// Left empty so the base does no reordering here; the reference line folder reorders its
        /// own children from the descriptor's ChildrenOrderChanged event.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        public override bool IsMoveDownSupported
        {
            get
            {
                if (IsSelected)
                {
                    return Parent.IsMoveDownSupported;
                }
                // True only if no selected grandchild is refused by CanMoveChildDown, and true
                // when none is selected. Example: two selected lines, one of them already last,
                // gives false.
                return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildDown(node.GraphNode)) == null;
            }
        }

        public override bool IsMoveUpSupported
        {
            get
            {
                if (IsSelected)
                {
                    return Parent.IsMoveUpSupported;
                }
                return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildUp(node.GraphNode)) == null;
            }
        }

        /// <summary>
        /// When not selected this returns true, which lets a selected child folder, whose own check
        /// defers to this parent, allow creation.
        /// </summary>
        public override bool IsCreateNewSupported => !IsSelected || Parent.IsCreateNewSupported;
        
        private List<ToolGraphTreeNode> SelectedChildCollectionTreeNodes
        {
            get
            {
                List<ToolGraphTreeNode> childNodes = new List<ToolGraphTreeNode>();
                foreach (ToolTreeNode treeNode in ChildNodes)
                {
                    // Cast assumes every selected grandchild is a ToolGraphTreeNode.
                    childNodes.AddRange(treeNode.ChildNodes.Where(node => node.IsSelected).Cast<ToolGraphTreeNode>());
                }
                return childNodes;
            }
        }
    }
}
