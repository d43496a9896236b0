using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Tree node of a settings editor (a settings view, or the view of an offline editor button):
    /// its pages are listed beneath it.
    /// </summary>
    public class SettingsEditorTreeNode : ToolGraphTreeNode
    {
        public SettingsEditorTreeNode(ToolTreeFactory toolTreeFactory, BaseView settingsEditor, ToolKitSelectionService selectionService, ToolDocument toolDocument,
            ToolTreeNode parent, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => settingsEditor.Name?.ToString(), settingsEditor, "SettingsEditorTreeXAML", parent, selectionService, userInteraction)
        {
            SettingsEditor = settingsEditor;
            ToolDocument = toolDocument;
            PopulateChildNodes();
        }

        public BaseView SettingsEditor { get; }

        public ToolDocument ToolDocument { get; }

        public override string CreateNewCommandToolTip => "Add new page";
        public override string CreateNewCommandImageResourceKey => "AddPageTreeXAML";
        public override bool IsCreateNewSupported => true;

        public override void CreateNewSubItem()
        {
            SettingsEditor.PageContainers.AddPage();
        }

        public override bool IsDeleteSupported => true;

        /// <summary>
        /// Deletes a page of the editor; the editor itself is deleted by the editors node.
        /// </summary>
        public override void Delete(ToolTreeNode node)
        {
            if (node is ToolGraphTreeNode child && child.GraphNode is IPageContainer pageContainer)
            {
                SettingsEditor.PageContainers.Delete(pageContainer);
                IsSelected = true;
                return;
            }
            Parent?.Delete(this);
        }

        public override void MoveUp(ToolTreeNode node)
        {
            SettingsEditor.MoveChildUp(((ToolGraphTreeNode)node).GraphNode);
        }

        public override void MoveDown(ToolTreeNode node)
        {
            SettingsEditor.MoveChildDown(((ToolGraphTreeNode)node).GraphNode);
        }
    }
}
