/*
 * A parameter tree node for read-only parameters that takes its behaviour from an IDataTypeNode.
 * Its parameter name and image come straight from that node. The default control descriptor and
 * the toolbox component list are built by the node's read-only methods. The other constructor
 * arguments go unchanged to ComponentBuildingParameterTreeNode.
 */
using System;
using System.Collections.Generic;

using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{

    public class ReadOnlyTreeNode : ComponentBuildingParameterTreeNode
    {
        /// <summary>
        /// The single source for every override below; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly IDataTypeNode _dataTypeNode;

        public ReadOnlyTreeNode(string name,
                                IDataTypeNode dataTypeNode,
                                TreeNode parent,
                                IDescriptorProvider descriptorProvider,
                                IServiceProvider serviceProvider,
                                PresentationFactory presentationFactory)
            : base(name, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _dataTypeNode = dataTypeNode;
        }


        #region Properties

        public override ToolParameterName ToolParameterName
        {
            get { return _dataTypeNode.ToolParameterName; }
        }

        public override string ImageSource
        {
            get { return _dataTypeNode.ImageSource; }
        }

        #endregion // Properties

        #region Implementation

        /// <summary>
        /// Returns the read-only form of the data type's default control, not the read-write one.
        /// </summary>
        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            return _dataTypeNode.CreateDefaultReadOnlyControlDescriptor();
        }

        /// <summary>
        /// Adds items to the caller's collection in place, using only the read-only component set.
        /// </summary>
        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels,
                                                                ToolboxItemFactory toolboxItemFactory)
        {
            _dataTypeNode.AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }

        #endregion // Implementation

    }
}
