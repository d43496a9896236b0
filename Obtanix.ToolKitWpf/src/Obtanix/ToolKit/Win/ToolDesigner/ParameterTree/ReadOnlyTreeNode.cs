namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System;
    using System.Collections.Generic;

    using Obtanix.DataAccess;
    using Obtanix.ToolKit.Design.ParameterTree;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Represents either a leaf or a folder in the tree of elements that make up a hierarchy
    /// of parameters that the user can choose from to add Tool Kit components.
    /// </summary>
    public class ReadOnlyTreeNode : ComponentBuildingParameterTreeNode
    {
        #region Private Fields

        /// <summary>
        /// The data-type node supplies the name, icon, default descriptor and list items; this tree
        /// node only chooses the read-only paths.
        /// </summary>
        private readonly IDataTypeNode _dataTypeNode;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyTreeNode" /> class.
        /// </summary>
        /// <param name="name">Name as displayed in the ParameterPicker.</param>
        /// <param name="dataTypeNode">The data type node.</param>
        /// <param name="parent">ParameterTreeNode that is one level above this one in the hierarchy.</param>
        /// <param name="descriptorProvider">Container for Parameter Descriptors</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        public ReadOnlyTreeNode(string name, IDataTypeNode dataTypeNode, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            // Not checked for null; every member below dereferences it.
            this._dataTypeNode = dataTypeNode;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the tool parameter name.
        /// </summary>
        /// <value>
        /// The tool parameter name.
        /// </value>
        public override ToolParameterName ToolParameterName
        {
            // Overridden so the name comes from the data-type node rather than from the base
            // constructor, which receives no name here.
            get
            {
                return this._dataTypeNode.ToolParameterName;
            }
        }

        /// <summary>
        /// Gets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        public override string ImageSource
        {
            // Uses the data-type icon, so it matches the parameter's type.
            get
            {
                return this._dataTypeNode.ImageSource;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates the default control descriptor.
        /// </summary>
        /// <returns></returns>
        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            // Always read-only, whatever the parameter's own access, because this node is used
            // where writing is not offered.
            return this._dataTypeNode.CreateDefaultReadOnlyControlDescriptor();
        }

        /// <summary>
        /// Adds the standard list items to a list
        /// </summary>
        /// <param name="componentViewModels">The list to add the component view models to.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Lists only read-only components, so no editable item can be dragged from this node.
            this._dataTypeNode.AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }
        #endregion
    }
}
