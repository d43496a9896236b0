/*
 * Represents a switchable panel view in the sharing tree, labelled by its descriptor's display
 * name, and never allows sharing, whatever node is being shared.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    internal class SwitchablePanelViewSharingTreeNode : SharingTreeNode
    {
        public SwitchablePanelViewSharingTreeNode(SwitchablePanelViewDescriptor switchablePanelViewDescriptor, Node sharedNode) : base(switchablePanelViewDescriptor.DisplayName, switchablePanelViewDescriptor, sharedNode)
        {           
        }

        public override bool AllowShare
        {
            get
            {
                return false;
            }
        }
    }
}
