/*
 * Makes a folder in the parameter tree a drag source that copies controls for the parameters
 * beneath it. When a drag starts, the selected nodes are walked in culture-aware name order.
 * Parameter nodes that match the current criteria add their descriptors directly, and folder nodes
 * recurse through all their descendants. Every node feeds one shared list, one parameter
 * dictionary and one parameter group, so repeated parameters are dropped and components are
 * stacked instead of overlapping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using Obtanix.ToolDesigner;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    class ComponentBuildingFolderTreeNode : FolderTreeNode, IDragSource
    {
        /// <summary>
        /// Passed to every descendant parameter node during the walk and to the drag data, so
        /// children use this folder's provider instead of their own.
        /// </summary>
        private readonly IDescriptorProvider _descriptorProvider;

        public ComponentBuildingFolderTreeNode(string name, TreeNode parent, IDescriptorProvider descriptorProvider)
            : base(name, parent)
        {
            _descriptorProvider = descriptorProvider;
        }

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Copy; }
        }

        public bool CaptureMouse()
        {
            return true;
        }

        public void DragFailed(IDataObject draggedDataObject)
        {

        }

        public IDataObject GetDraggableObject(Point dragStartPoint, FrameworkElement elementDragged)
        {
            var controlDescriptors = new List<IControlDescriptor>();
            // Keyed by parameter name so AddDefaultDescriptors can skip a parameter reached twice,
            // for example one selected directly and also inside a selected folder.
            var parameterDescriptors = new Dictionary<ToolParameterName, Sid.IParameterDescriptor>();
            // One group serves the whole drag: its first child adds it to the top-level list, and
            // later children only join it.
            var parameterGroupDescriptor = new ParameterGroupDescriptor();

            // Order matters because each new top-level descriptor is pushed down by the summed
            // heights of those already added, so the stacked layout follows the name order.
            foreach (var node in SelectedNodes.OrderBy(selectedNode => selectedNode.Name, new StringSortComparer()))
            {
                if (node is ComponentBuildingParameterTreeNode && node.MatchesCriteria)
                {
                    ((ComponentBuildingParameterTreeNode)node).AddDefaultDescriptors(_descriptorProvider, controlDescriptors, parameterDescriptors, parameterGroupDescriptor);
                }
                else if (node is ComponentBuildingFolderTreeNode)
                {
                    ((ComponentBuildingFolderTreeNode)node).AddLeafControlDescriptors(node, controlDescriptors, parameterDescriptors, parameterGroupDescriptor);
                }
            }

            DataObject dataObject = new DataObject();
            // The first control descriptor is null if no selected node produced one. Multiple
            // parameters are flagged when more than one distinct parameter was collected.
            dataObject.SetData("DragDataFormat", new DragData(controlDescriptors.ToArray(), parameterDescriptors, new Point(0, 0), parameterDescriptors.Count > 1, controlDescriptors.FirstOrDefault(), _descriptorProvider));
            return dataObject;
        }

        public bool IsDraggable(FrameworkElement dragElement)
        {
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        /// <summary>
        /// Depth-first and pre-order: the node itself is tried first, then its children sorted by
        /// name. Folders contribute only through their descendants, and a parameter node failing
        /// MatchesCriteria is skipped while its children are still visited.
        /// </summary>
        internal void AddLeafControlDescriptors(TreeNode node, ICollection<IControlDescriptor> controlDescriptors, IDictionary<ToolParameterName, Sid.IParameterDescriptor> parameterDescriptors, ParameterGroupDescriptor parameterGroupDescriptor)
        {
            if (node is ComponentBuildingParameterTreeNode && node.MatchesCriteria)
            {
                ((ComponentBuildingParameterTreeNode)node).AddDefaultDescriptors(_descriptorProvider, controlDescriptors, parameterDescriptors, parameterGroupDescriptor);
            }

            foreach (var childNode in node.Nodes.OrderBy(selectedNode => selectedNode.Name, new StringSortComparer()))
            {
                AddLeafControlDescriptors(childNode, controlDescriptors, parameterDescriptors, parameterGroupDescriptor);
            }
        }

        private class StringSortComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // StringSort puts hyphens, apostrophes and other symbols before letters and
                // digits, and the order depends on the current culture.
                return System.Globalization.CultureInfo.CurrentCulture.CompareInfo.Compare(x, y, System.Globalization.CompareOptions.StringSort);
            }
        }
    }
}
