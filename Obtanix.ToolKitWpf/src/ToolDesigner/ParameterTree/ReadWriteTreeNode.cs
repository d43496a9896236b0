using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    // a tree node that repesents a read write tool parameter with data that does NOT continuously refresh
    // a read write tool parameter can be edited and write its data to GAP
    public class ReadWriteTreeNode : ComponentBuildingParameterTreeNode
    {
        private readonly IDataTypeNode _dataTypeNode;

        public ReadWriteTreeNode(string name, IDataTypeNode dataTypeNode, Obtanix.ToolDesigner.ParameterTree.TreeNode parent, DataAccess.IDescriptorProvider descriptorProvider) 
            : base(name, parent, descriptorProvider)
        {
            _dataTypeNode = dataTypeNode;
        }

        public override ToolParameterName ToolParameterName => _dataTypeNode.ToolParameterName;

        public override string ImageResourceKey => _dataTypeNode.ImageResourceKey;

        /// <summary>
        /// Delegates to the data type node's read write default; for a TimeSpanNode this still
        /// yields a read-only view.
        /// </summary>
        protected override void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            _dataTypeNode.CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        /// <summary>
        /// A read write tree lists the editable entries and also the read-only ones, so the
        /// designer can place either kind.
        /// </summary>
        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            _dataTypeNode.AddReadWriteComponentsListItemViewModels(componentViewModels);
        }
    }
}
