/*
 * Represents a switchable panel in the sharing tree, labelled by its display name.
 */
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    internal class SwitchablePanelSharingTreeNode : SharingTreeNode
    {
        public SwitchablePanelSharingTreeNode(SwitchablePanel switchablePanel, Node sharedNode) : base(switchablePanel.DisplayName, switchablePanel, sharedNode)
        {
        }
        public override bool AllowShare
        {
            get
            {
                // Sharing is refused only when the shared node is a parameter group row; any other
                // node passes.
                return (SharedNode as IParameterGroupRow)==null;
            }
        }
    }
}
