namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Design.ParameterTree;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Represents either a leaf or a folder in the tree of elements that make up a hierarchy
    /// of parameters that the user can choose from to add Tool Kit components.
    /// </summary>
    public class Table2DNode : ComponentBuildingParameterTreeNode
    {
        #region Public Constants

        /// <summary>
        /// "2D Table" list item identifier
        /// </summary>
        public const string LookupTable2dIdentifier = "2D Table";

        /// <summary>
        /// Lookup table 2d icon resource (using pack syntax)
        /// </summary>
        public const string LookupTable2dImageSource = "/ToolKit;component/Images/Table2D.png";

        #endregion
        #region Private Fields and Properties

        /// <summary>
        /// Table descriptor used both for the 2D control and for the parameter mapping in the
        /// toolbox item.
        /// </summary>
        private readonly LookupTableDescriptor _lookupTableDescriptor;

        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Table2DNode"/> class.
        /// </summary>
        /// <param name="name">Name as displayed in the ParameterPicker.</param>
        /// <param name="toolParameterName">The tool parameter name.</param>
        /// <param name="lookupTableDescriptor">The lookup table descriptor.</param>
        /// <param name="parent">ParameterTreeNode that is one level above this one in the hierarchy.</param>
        /// <param name="descriptorProvider">Container for Parameter Descriptors</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="presentationFactory">The presentation factory.</param>
        public Table2DNode(string name, ToolParameterName toolParameterName, LookupTableDescriptor lookupTableDescriptor, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            // Not checked for null; the descriptor and the toolbox item both depend on it.
            this._lookupTableDescriptor = lookupTableDescriptor;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Lookup table icon resource (using pack syntax)
        /// </summary>
        public override string ImageSource
        {
            get
                {
                // Fixed icon, separate from the 3D table icon so the two can be told apart in the
                // tree.
                return LookupTable2dImageSource;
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
            // A new descriptor on every call, so each placed control has its own settings.
            return new LookupTable2DDescriptor(this.ToolParameterName, this._lookupTableDescriptor);
        }

        /// <summary>
        /// Adds the standard list items to a list
        /// </summary>
        /// <param name="componentViewModels">The list to add the component view models to.</param>
        /// <param name="toolboxItemFactory">The toolbox item factory.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It's disposed elsewhere")]
        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // One item only; a table is offered as a single component with no read-only or
            // read-write split.
            componentViewModels.Add(new ComponentListItemViewModel(LookupTable2dIdentifier, LookupTable2dImageSource, toolboxItemFactory.Build(this.ToolParameterName, this._lookupTableDescriptor, this.CreateDefaultControlDescriptor())));
        }
        #endregion
    }
}
