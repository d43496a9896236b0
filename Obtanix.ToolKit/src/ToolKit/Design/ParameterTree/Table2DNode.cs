using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents a two dimensional lookup table node in the tree.
    /// </summary>
    public class Table2DNode : ComponentBuildingParameterTreeNode
    {
        /// <summary>
        /// Gets the name of the two dimensional lookup table component.
        /// </summary>
        public const string LookupTable2dIdentifier = "2D Table";

        /// <summary>
        /// Gets the image source string for 2d lookup table components.
        /// </summary>
        public const string LookupTable2dImageSource = "/ToolKit;component/Images/Table2D.png";

        /// <summary>
        /// Stores the lookup table descriptor.
        /// </summary>
        private readonly LookupTableDescriptor _lookupTableDescriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="Table2DNode" /> class.
        /// </summary>
        public Table2DNode(string name, ToolParameterName toolParameterName, LookupTableDescriptor lookupTableDescriptor, TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            // The same table descriptor feeds the default control and the toolbox item.
            _lookupTableDescriptor = lookupTableDescriptor;
        }

        public override string ImageSource
        {
            // Same image for the tree node and the component list entry.
            get { return LookupTable2dImageSource; }
        }

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            // A 2D table always uses this one control, whatever the parameter's access.
            return new LookupTable2DDescriptor(new LocalizedString(_lookupTableDescriptor.IndexArrayDescriptors[0].Name.LastSubName),
                new LocalizedString(_lookupTableDescriptor.OutputArrayDescriptor.Name.LastSubName), ToolParameterName, _lookupTableDescriptor);
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Only one component is offered; there is no read-only variant for tables.
            componentViewModels.Add(new ComponentListItemViewModel(LookupTable2dIdentifier,
                LookupTable2dImageSource,
                toolboxItemFactory.Build(ToolParameterName, _lookupTableDescriptor, CreateDefaultControlDescriptor())));
        }
    }
}
