/*
 * Creates folder nodes for the component-building parameter tree, handing each the view and
 * presentation factory it later needs to build draggable toolbox items from its selection.
 */
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Design.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class ComponentBuildingFolderTreeNodeFactory : IParameterTreeNodeFactory
    {
        private readonly BaseView _view;
        private readonly PresentationFactory _presentationFactory;
        public ComponentBuildingFolderTreeNodeFactory(BaseView view, PresentationFactory presentationFactory)
        {
            _view = view;
            _presentationFactory = presentationFactory;
        }

        public TreeNode Build(string name, TreeNode parent)
        {
            return new ComponentBuildingFolderTreeNode(name, parent, _view, _presentationFactory);
        }
    }
}
