/*
 * Builds the folder nodes of the delimited-name parameter tree and gives each one the view's
 * ToolDeviceToSidSpecificationsMaps as its descriptor provider.
 */
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;
using DelimitedNameTree = Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;
using Obtanix.DataAccess;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    class ComponentBuildingFolderTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        private readonly BaseView _view;

        public ComponentBuildingFolderTreeNodeFactory(BaseView view)
        {
            _view = view;
        }

        public TreeNode Build(string name, TreeNode parent)
        {
            // The property is read on every Build, so each folder gets whatever the view holds at
            // the moment it is created.
            return new ComponentBuildingFolderTreeNode(name, parent, _view.ToolDeviceToSidSpecificationsMaps);
        }
    }
}
