using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents a three dimensional lookup table node in the tree.
    /// </summary>
    public class Table3DNode : ComponentBuildingParameterTreeNode
    {
        /// <summary>
        /// Gets the name of the three dimensional lookup table component.
        /// </summary>
        public const string LookupTable3dIdentifier = "3D Table";

        /// <summary>
        /// Gets the image source string for 3d lookup table components.
        /// </summary>
        public const string LookupTable3dImageSource = "/ToolKit;component/Images/Table3D.png";

        /// <summary>
        /// Stores the lookup table descriptor.
        /// </summary>
        private readonly LookupTableDescriptor _lookupTableDescriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="Table3DNode" /> class.
        /// </summary>
        public Table3DNode(string name, ToolParameterName toolParameterName, LookupTableDescriptor lookupTableDescriptor, TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            // The same table descriptor feeds the default control and the toolbox item.
            _lookupTableDescriptor = lookupTableDescriptor;
        }

        public override string ImageSource
        {
            // Same image for the tree node and the component list entry.
            get { return LookupTable3dImageSource; }
        }

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            // A 3D table always uses this one control, whatever the parameter's access.
            return new LookupTable3DDescriptor(ToolParameterName, _lookupTableDescriptor);
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Only one component is offered; there is no read-only variant for tables.
            componentViewModels.Add(new ComponentListItemViewModel(LookupTable3dIdentifier,
                LookupTable3dImageSource,
                toolboxItemFactory.Build(ToolParameterName, _lookupTableDescriptor, CreateDefaultControlDescriptor())));
        }
    }
}
