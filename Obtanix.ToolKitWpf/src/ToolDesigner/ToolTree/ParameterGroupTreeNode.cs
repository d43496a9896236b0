/*
 * Represents a parameter group in the designer tree, titled by the group's trimmed title or
 * "[Parameter Group]" when that is empty. A paste can bring a single node the group accepts, or a
 * whole group. For a whole group, the pasted group's control children are moved into this one.
 * Each insertion goes to the top of the group and is recorded as an add operation. The node can
 * also build a new group from deep copies of chosen child nodes.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    public class ParameterGroupTreeNode : ContainerTreeNode
    {
        private readonly ParameterGroupDescriptor _parameterGroupDescriptor;

        public ParameterGroupTreeNode(ToolTreeFactory toolTreeFactory, ParameterGroupDescriptor parameterGroupDescriptor, ToolGraphTreeNode parent, ToolKitSelectionService selectionService, ToolDocument toolDocument, IUserInteraction userInteraction) : 
            base(toolTreeFactory, () => 
            { 
                var title = parameterGroupDescriptor.Title.ToString().Trim(); 
                return string.IsNullOrEmpty(title) ? "[Parameter Group]" : title; 
            }, parameterGroupDescriptor, "GroupBoxTreeXAML", parent, selectionService, userInteraction)
        {
            _parameterGroupDescriptor = parameterGroupDescriptor;
        }

        public ParameterGroupDescriptor GetDescriptorCopy(List<ToolGraphTreeNode> childNodes)
        {
            // Only Location is taken from this group. The copy holds deep copies of the given
            // nodes' graph nodes in list order, not this group's own children.
            var descriptorCopy = new ParameterGroupDescriptor()
            {
                Location = _parameterGroupDescriptor.Location
            };

            foreach (var childNode in childNodes)
            {
                var childCopy = (Node)childNode.GraphNode.DeepCopy<IToolGraphNode>();
                descriptorCopy.AddChild(childCopy);
            }

            return descriptorCopy;
        }

        public override bool CanPaste(IToolGraphNode node)
        {
            return node is ParameterGroupDescriptor || _parameterGroupDescriptor.CanParent(node);
        }

        public override void Paste(IToolGraphNode node)
        {
            if(node is ParameterGroupDescriptor parameterGroupDescriptor)
            {
                // Children are taken from the end and each is inserted at index 0, which keeps
                // their order. With A, B, C: C goes in first, then B before it, then A, giving A,
                // B, C at the top. Children that are not IControlDescriptor are removed from the
                // pasted group but not added here.
                while(parameterGroupDescriptor.Children.Count > 0)
                {
                    IToolGraphNode childNode = parameterGroupDescriptor.Children[parameterGroupDescriptor.Children.Count - 1];
                    parameterGroupDescriptor.RemoveChild(childNode);

                    if(childNode is IControlDescriptor p)
                    {
                        PasteChild(p);
                    }
                }
            }
            else if(_parameterGroupDescriptor.CanParent(node))
            {
                PasteChild(node);
            }
        }

        private void PasteChild(IToolGraphNode node)
        {
            // The add operation is recorded before the insert, and both use index 0, so the
            // recorded change matches the actual position.
            AddChangeOperation(new AddOperation(GraphNode, node, 0));
            _parameterGroupDescriptor.InsertChild(node, 0);
        }
    }
}
