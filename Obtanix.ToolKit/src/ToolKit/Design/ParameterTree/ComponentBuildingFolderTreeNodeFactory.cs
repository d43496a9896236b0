/*
 * Tree-node factory that creates a ComponentBuildingFolderTreeNode for each name the
 * delimited-name tree asks for. Every folder gets the same view and presentation factory, so any
 * folder can later build drag data from its selection.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;
using DelimitedNameTree = Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.DataAccess;
namespace Obtanix.ToolKit.Design.ParameterTree
{internal class ComponentBuildingFolderTreeNodeFactory:DelimitedNameTree.IParameterTreeNodeFactory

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
} }
