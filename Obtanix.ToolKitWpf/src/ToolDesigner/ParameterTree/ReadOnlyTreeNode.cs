using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    // a tree node that repesents a read only tool parameter with data that does NOT continuously refresh
    // a read only tool parameter cannot be edited and does not write to GAP
    public class ReadOnlyTreeNode : ComponentBuildingParameterTreeNode
    {
        private readonly IDataTypeNode _dataTypeNode;

        public ReadOnlyTreeNode(string name, IDataTypeNode dataTypeNode, Obtanix.ToolDesigner.ParameterTree.TreeNode parent, DataAccess.IDescriptorProvider descriptorProvider) 
            : base(name, parent, descriptorProvider) 
        {
            _dataTypeNode = dataTypeNode;
        }

        public override ToolParameterName ToolParameterName => _dataTypeNode.ToolParameterName;

        public override string ImageResourceKey => _dataTypeNode.ImageResourceKey;

        /// <summary>
        /// Only the descriptor handed to addToParameterGroup is built; addToDescriptors is passed
        /// on but the data type node decides whether to use it, and the shown nodes never do.
        /// </summary>
        protected override void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            _dataTypeNode.CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        /// <summary>
        /// Offers only the read-only entries of the data type node, so this tree never lists an
        /// editable component for the parameter.
        /// </summary>
        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            _dataTypeNode.AddReadOnlyComponentsListItemViewModels(componentViewModels);
        }
    }
}
