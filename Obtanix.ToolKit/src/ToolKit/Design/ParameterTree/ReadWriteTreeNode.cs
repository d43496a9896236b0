/*
 * A parameter tree node for writable parameters. It matches the read-only node except that it
 * calls the read-write methods of its IDataTypeNode. The parameter name and image come from that
 * node. The default control descriptor and the toolbox components are the data type's read-write
 * variants. All other construction data goes to ComponentBuildingParameterTreeNode.
 */
using System;
using System.Collections.Generic;

using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{

    public class ReadWriteTreeNode : ComponentBuildingParameterTreeNode
    {
        /// <summary>
        /// Data type node that supplies the name, image, control and components; it is set only in
        /// the constructor.
        /// </summary>
        private readonly IDataTypeNode _dataTypeNode;

        public ReadWriteTreeNode(string name,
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
        /// Returns the editable default control of the data type, so the designer places a writable
        /// control for this parameter.
        /// </summary>
        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            return _dataTypeNode.CreateDefaultReadWriteControlDescriptor();
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels,
                                                                ToolboxItemFactory toolboxItemFactory)
        {
            // Fills the given collection in place with the data type's read-write components.
            _dataTypeNode.AddReadWriteComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }

        #endregion // Implementation

    }
}
