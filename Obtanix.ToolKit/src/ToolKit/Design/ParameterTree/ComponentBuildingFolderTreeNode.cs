/*
 * Folder node in the parameter tree that turns the current selection into drag-and-drop data.
 * GetDraggableObject walks the selected nodes in culture-aware name order. Parameter nodes that
 * match the current criteria add their default control and parameter descriptors. Selected folders
 * are descended through with AddLeafControlDescriptors. The collected descriptors are wrapped in a
 * ToolKitToolboxItem inside a Windows Forms DataObject.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.ToolDesigner.ParameterTree;
using DataObject = System.Windows.Forms.DataObject;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility.DragDrop;
namespace Obtanix.ToolKit.Design.ParameterTree
{public class ComponentBuildingFolderTreeNode:FolderTreeNode,IDraggableObjectProvider

{
    private readonly BaseView _view;

    private readonly PresentationFactory _presentationFactory;

    public ComponentBuildingFolderTreeNode(string name, TreeNode parent, BaseView view, PresentationFactory presentationFactory)
        : base(name, parent)
    {
        _view = view;

        _presentationFactory = presentationFactory;
    }

    public DataObject GetDraggableObject()
    {
        var controlDescriptors = new List<IControlDescriptor>();

        var parameterDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor>();

        // Contributes nothing for a selected parameter node that fails the criteria, or for a node
        // that is neither type.
        foreach (TreeNode selectedNode in SelectedNodes.OrderBy(selectedNode => selectedNode.Name, new StringSortComparer()))
        {
            if (selectedNode is ComponentBuildingParameterTreeNode
                && selectedNode.MatchesCriteria)
            {
                ((ComponentBuildingParameterTreeNode) selectedNode).AddDefaultDescriptors(_view.DeviceApplications,
                    controlDescriptors, parameterDescriptors);
            }
            else if (selectedNode is ComponentBuildingFolderTreeNode)
            {
                ((ComponentBuildingFolderTreeNode) selectedNode).AddLeafControlDescriptors(
                    selectedNode, controlDescriptors, parameterDescriptors, _view.DeviceApplications);
            }
        }
        return new DataObject(new ToolKitToolboxItem(controlDescriptors.ToArray(), parameterDescriptors,
            _view.DeviceApplications, _presentationFactory));
    }

    /// <summary>
    /// Depth-first: a node is added before its children, and siblings are visited in sorted name
    /// order, so the control order follows the tree. The descriptor provider is passed unchanged to
    /// every parameter node.
    /// </summary>
    internal void AddLeafControlDescriptors(TreeNode node, ICollection<IControlDescriptor> controlDescriptors, IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, IDescriptorProvider descriptorProvider)
    {
        if (node is ComponentBuildingParameterTreeNode && node.MatchesCriteria)
        {
            ((ComponentBuildingParameterTreeNode)node).AddDefaultDescriptors(descriptorProvider, controlDescriptors, parameterDescriptors);
        }
        foreach (TreeNode childNode in node.Nodes.OrderBy(selectedNode => selectedNode.Name, new StringSortComparer()))
        {

            AddLeafControlDescriptors(childNode, controlDescriptors, parameterDescriptors, descriptorProvider);
        }
    }

    private class StringSortComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // StringSort places hyphens, apostrophes and other symbols before letters and digits.
            // The current culture decides the rest of the order, so the order of the dropped
            // controls can differ between user locales.
            return CultureInfo.CurrentCulture.CompareInfo.Compare(x, y, CompareOptions.StringSort);
        }
    }
} }
