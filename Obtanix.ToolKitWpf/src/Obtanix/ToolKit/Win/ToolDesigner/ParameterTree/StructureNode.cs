namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Design.ParameterTree;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.Tool.Structure;

    /// <summary>
    /// Represents either a leaf or a folder in the tree of elements that make up a hierarchy
    /// of parameters that the user can choose from to add Tool Kit components.
    /// </summary>
    public class StructureNode : ComponentBuildingParameterTreeNode
    {
        #region Public Constants

        /// <summary>
        /// "Structure" list item identifier
        /// </summary>
        public const string StructureIdentifier = "Structure";

        /// <summary>
        /// Structure icon resource (using pack syntax)
        /// </summary>
        public const string StructureImageSource = "/ToolKit;component/Images/Structure.png";

        #endregion

        #region Private Fields and Properties

        /// <summary>
        /// The whole-structure descriptor is used for the toolbox item, not the descriptors of the
        /// fields.
        /// </summary>
        private readonly StructureParameterDescriptor _structureParameterDescriptor;
        /// <summary>
        /// Field nodes in display order; each one adds one child descriptor.
        /// </summary>
        private List<IDataTypeNode> _fields;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="StructureNode"/> class.
        /// </summary>
        /// <param name="name">Name as displayed in the ParameterPicker.</param>
        /// <param name="toolParameterName">The tool parameter name.</param>
        /// <param name="structureParameterDescriptor">The structure parameter descriptor.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="parent">ParameterTreeNode that is one level above this one in the hierarchy.</param>
        /// <param name="descriptorProvider">Container for Parameter Descriptors</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        public StructureNode(string name, ToolParameterName toolParameterName, StructureParameterDescriptor structureParameterDescriptor, List<IDataTypeNode> fields, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            // The list is kept by reference, not copied, so later changes by the caller show up in
            // the next descriptor built.
            this._structureParameterDescriptor = structureParameterDescriptor;
            this._fields = fields;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        public override string ImageSource
        {
            get
                {
                // The icon is fixed, whatever the field types are.
                return StructureImageSource;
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
            // Each field follows its own parameter's access, so one structure can mix read-only
            // and editable children.
            List<IControlDescriptor> descriptors = new List<IControlDescriptor>();
            // Throws if fields is null; an empty list gives a structure with no children.
            foreach (IDataTypeNode node in this._fields)
            {
                // A TimeSpan field always adds a read-only descriptor here, since its default
                // never asks for read-write.
                descriptors.Add(node.CreateDefaultControlDescriptor());
            }
            // Children stay in field order, and that order is fixed in the array.
            return new StructureControlDescriptor(this.ToolParameterName, descriptors.ToArray());
        }



        /// <summary>
        /// Adds the standard list items to a list
        /// </summary>
        /// <param name="componentViewModels">The list to add the component view models to.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed elsewhere")]
        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Only one item is offered, and it is the same whether the tree node is read-only or
            // read-write.
            componentViewModels.Add(new ComponentListItemViewModel(StructureIdentifier, StructureImageSource, toolboxItemFactory.Build(this.ToolParameterName, this._structureParameterDescriptor, this.CreateDefaultControlDescriptor())));
        }
        #endregion
    }
}
