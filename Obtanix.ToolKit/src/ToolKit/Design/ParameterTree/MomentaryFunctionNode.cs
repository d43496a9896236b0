/*
 * A tree node for a momentary-function parameter. It offers one "Momentary Button" component whose
 * control is a MomentaryButtonDescriptor. That control starts with two default SerializableColor
 * values and the application's default identifier for the parameter. The tree shows a function
 * icon, while the list entry shows a toggle-button image.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class MomentaryFunctionNode : ComponentBuildingParameterTreeNode
    {
        public const string MomentaryButtonIdentifier = "Momentary Button";
        private readonly MomentaryFunctionDescriptor _functionDescriptor;

        public MomentaryFunctionNode(string name, ToolParameterName toolParameterName, MomentaryFunctionDescriptor functionDescriptor,
            TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _functionDescriptor = functionDescriptor;
        }

        public override string ImageSource
        {
            // This tree icon differs from the ToggleButton.png image used for the list entry
            // below.
            get { return "/ToolKit;component/Images/Function.png"; }
        }

        #region Overrides of ComponentBuildingParameterTreeNode

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            // Both colour arguments are fresh default SerializableColor instances, so a new button
            // starts with default colours.
            return new MomentaryButtonDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _functionDescriptor, new SerializableColor(), new SerializableColor());
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The list entry reuses the default control descriptor, so a dragged node and a chosen
            // list entry produce identical buttons.
            componentViewModels.Add(new ComponentListItemViewModel(MomentaryButtonIdentifier, "/ToolKit;component/Images/ToggleButton.png", toolboxItemFactory.Build(ToolParameterName, _functionDescriptor, CreateDefaultControlDescriptor())));
        }
        #endregion
    }
}
