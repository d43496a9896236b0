/*
 * Tree node for a momentary function parameter, offering a single Momentary Button component. It
 * uses the same function icon in the tree and the same toggle button icon in its list entry as
 * FunctionNode.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class MomentaryFunctionNode : ComponentBuildingParameterTreeNode
    {
        public const string MomentaryButtonIdentifier = "Momentary Button";

        /// <summary>
        /// Used only when building the toolbox item; the control descriptor is not given it.
        /// </summary>
        private readonly MomentaryFunctionDescriptor _functionDescriptor;

        public MomentaryFunctionNode(string name, ToolParameterName toolParameterName, MomentaryFunctionDescriptor functionDescriptor, TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _functionDescriptor = functionDescriptor;
        }

        public override string ImageSource
        {
            get { return "/ToolKit;component/Images/Function.png"; }
        }

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            // The button descriptor is built from the parameter name alone, unlike the function
            // button, which also receives its descriptor.
            return new MomentaryButtonDescriptor(ToolParameterName);
        }

        /// <summary>
        /// Calls CreateDefaultControlDescriptor, so the list entry and the default control are
        /// configured the same way.
        /// </summary>
        protected override void AddComponentsListItemViewModels(System.Collections.Generic.ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(new ComponentListItemViewModel(
                MomentaryButtonIdentifier, 
                "/ToolKit;component/Images/ToggleButton.png", 
                toolboxItemFactory.Build(ToolParameterName, _functionDescriptor, CreateDefaultControlDescriptor())));
        }
    }
}
