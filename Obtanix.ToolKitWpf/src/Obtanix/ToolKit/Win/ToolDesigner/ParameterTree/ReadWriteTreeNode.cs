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
    public class ReadWriteTreeNode : ComponentBuildingParameterTreeNode
    {
        #region Private Fields

        /// <summary>
        /// The data-type node supplies the name, icon, default descriptor and list items; this tree
        /// node picks the read-write paths.
        /// </summary>
        private readonly IDataTypeNode _dataTypeNode;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadWriteTreeNode"/> class.
        /// </summary>
        /// <param name="name">Name as displayed in the ParameterPicker.</param>
        /// <param name="dataTypeNode">The data type node.</param>
        /// <param name="parent">ParameterTreeNode that is one level above this one in the hierarchy.</param>
        /// <param name="descriptorProvider">Container for Parameter Descriptors</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        public ReadWriteTreeNode(string name, IDataTypeNode dataTypeNode, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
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
            // Overridden so the name comes from the data-type node; the base constructor receives
            // no name here.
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
            // Always the read-write descriptor; for TimeSpanNode this is null, because editing
            // time spans is not supported.
            return this._dataTypeNode.CreateDefaultReadWriteControlDescriptor();
        }

        /// <summary>
        /// Adds the standard list items to a list
        /// </summary>
        /// <param name="componentViewModels">The list to add the component view models to.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Lists both editable and read-only items; for TimeSpanNode this adds nothing.
            this._dataTypeNode.AddReadWriteComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }

        #endregion
    }
}
