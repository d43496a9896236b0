/*
 * Tree node for a switchable panel view descriptor, labelled with its parameter's display name. It
 * adds panels under a generated unique name and removes panels through the graph node, reporting
 * refused removals to the user. It pastes accepted nodes at the front of the panel list with an
 * undo record.
 */
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class SwitchablePanelViewTreeNode : ToolGraphTreeNode
	{
        private readonly SwitchablePanelViewDescriptor _switchablePanelViewDesc;
        private readonly ToolTreeFactory _toolTreeFactory;

        public SwitchablePanelViewTreeNode(
            ToolTreeFactory toolTreeFactory,
            SwitchablePanelViewDescriptor switchablePanelViewDesc,
            ToolGraphTreeNode parent,
            ToolKitSelectionService selectionService,
            ToolDocument toolDocument,
            IUserInteraction userInteraction) : base(toolTreeFactory, () => "[Switchable Panel] " + switchablePanelViewDesc.ParameterName.DisplayName, switchablePanelViewDesc, "PanelsTreeXAML", parent, selectionService, userInteraction)
        {
            _toolTreeFactory = toolTreeFactory;
            _switchablePanelViewDesc = switchablePanelViewDesc;
        }

        public override string CreateNewCommandToolTip => "Add new panel";
        public override string CreateNewCommandImageResourceKey => "AddPanelTreeXAML";

        public override bool IsCreateNewSupported => true;

        public override void CreateNewSubItem()
        {
            // The panel is added to the graph before the base runs.
            GraphNode.AddChild(new SwitchablePanel(GetPanelName()));
            base.CreateNewSubItem();
        }

        public override bool IsDeleteSupported => true;

        public override void Delete(ToolTreeNode node)
        {
            if (!(node is SwitchablePanelTreeNode switchablePanelTreeNode))
            {
                return;
            }
            // The panel node is deselected before removal is attempted.
            switchablePanelTreeNode.IsSelected = false;
            try
            {
                GraphNode.RemoveChild(switchablePanelTreeNode.GraphNode);
                foreach (ToolTreeNode treeNode in ChildNodes)
                {
                    treeNode.IsSelected = false;
                }
                // On success every child is deselected and this view node takes the selection.
                IsSelected = true;
            }
            catch (System.InvalidOperationException e)
            {
                // If RemoveChild throws InvalidOperationException, its message is shown to the
                // user and no other selection changes are made.
                UserInteraction.InformUser(null, e.Message);
            }
        }

        public override void  Paste(IToolGraphNode node)
            {
            if (_switchablePanelViewDesc.CanParent(node))
            {
                // The undo record is added before InsertChild, and index 0 puts the pasted node
                // first.
                AddChangeOperation(new AddOperation(_switchablePanelViewDesc, node));
                _switchablePanelViewDesc.InsertChild(node, 0);
            }
        }

        private string GetPanelName()
        {
            // Tries "Panel 0", "Panel 1" and so on, returning the first unused name: with Panel 0
            // and Panel 2 present it returns "Panel 1". Equals is case-sensitive, so "panel 1"
            // would not block "Panel 1".
            int i = 0;
            string name = "Panel " + i;
            while (_switchablePanelViewDesc.Panels.Any(panel => panel.Name.Equals(name)))
            {                
                i++;
                name = "Panel " + i;
            }

            return name;
        }
	}
}
