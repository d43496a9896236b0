/*
 * Makes a folder in the component-building parameter tree draggable by turning the current
 * selection into one toolbox item that carries a default control per parameter. Selected parameter
 * nodes are taken directly and selected folders are walked recursively. Both paths share one
 * dictionary, so a parameter reached twice contributes a single control. Parameter descriptors
 * come from the view's device applications, and the result is wrapped in a Windows Forms
 * DataObject for drag and drop.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Win.ToolDesigner.ParameterTree.DragDrop;
using DataObject = System.Windows.Forms.DataObject;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class ComponentBuildingFolderTreeNode : FolderTreeNode, IDraggableObjectProvider
    {
        /// <summary>
        /// Orders names by current-culture rules with StringSort, so hyphens and apostrophes sort
        /// as symbols. For example, "co-op" comes before "coat", whereas word sort would put "coat"
        /// first. The resulting control order can differ between user cultures.
        /// </summary>
        private sealed class StringSortComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return CultureInfo.CurrentCulture.CompareInfo.Compare(x, y, CompareOptions.StringSort);
            }
        }

        private readonly BaseView _view;
        private readonly PresentationFactory _presentationFactory;


        public ComponentBuildingFolderTreeNode(string name, TreeNode parent, BaseView view, PresentationFactory presentationFactory) : base(name, parent)
        {
            _view = view;
            _presentationFactory = presentationFactory;
        }

        public DataObject GetDraggableObject()
        {
            var controlDescriptors = new List<IControlDescriptor>();
            var parameterDescriptors = new Dictionary<ToolParameterName, IParameterDescriptor>();

            // Sorting by name fixes the order of the resulting controls. Selected parameter nodes
            // are added only when they match the current criteria.
            foreach (var node in SelectedNodes.OrderBy(selectedNode => selectedNode.Name, new StringSortComparer()))
            {
                if (node is ComponentBuildingParameterTreeNode && node.MatchesCriteria)
                {
                    var parameterNode = (ComponentBuildingParameterTreeNode)node;
                    parameterNode.AddDefaultDescriptors(_view.DeviceApplications, controlDescriptors, parameterDescriptors);
                }
                else if (node is ComponentBuildingFolderTreeNode)
                {
                    var folderNode = ((ComponentBuildingFolderTreeNode)node);
                    folderNode.AddLeafControlDescriptors(node, controlDescriptors, parameterDescriptors, _view.DeviceApplications);
                }
            }

            var toolKitToolboxItem = new ToolKitToolboxItem(controlDescriptors.ToArray(), parameterDescriptors, _view.DeviceApplications, _presentationFactory);
            return new DataObject(toolKitToolboxItem);
        }

        /// <summary>
        /// Walks the tree depth-first: the node itself is added if it is a parameter node matching
        /// the criteria, then its children are visited in name order. A folder contributes only
        /// through its descendants.
        /// </summary>
        internal void AddLeafControlDescriptors(TreeNode node, ICollection<IControlDescriptor> controlDescriptors, IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, IDescriptorProvider descriptorProvider)
        {
            if (node is ComponentBuildingParameterTreeNode && node.MatchesCriteria)
            {
                ((ComponentBuildingParameterTreeNode)node).AddDefaultDescriptors(descriptorProvider, controlDescriptors, parameterDescriptors);
            }

            foreach (var childNode in node.Nodes.OrderBy(selectedNode => selectedNode.Name, new StringSortComparer()))
                AddLeafControlDescriptors(childNode, controlDescriptors, parameterDescriptors, descriptorProvider);
        }
    }
}
