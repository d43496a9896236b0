using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Design.ParameterTree
{ 
    /// <summary>
    /// Represents a function node in the tree. Functions are command/buttons.
    /// </summary>
    public class FunctionNode : ComponentBuildingParameterTreeNode
    {
        /// <summary>
        /// Gets the name of the button component.
        /// </summary>
        public const string FunctionButtonIdentifier = "Function Button";

        /// <summary>
        /// Gets the image source string for button components.
        /// </summary>
        public const string FunctionImageSource = "/ToolKit;component/Images/Function.png";

        /// <summary>
        /// Stores the function descriptor.
        /// </summary>
        private readonly FunctionDescriptor _functionDescriptor;


        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionNode" /> class.
        /// </summary>
        public FunctionNode(string name, ToolParameterName toolParameterName, FunctionDescriptor functionDescriptor, TreeNode parent, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            // Held for the node's lifetime and handed both to the default button descriptor and to
            // the toolbox item, so both describe the same function.
            _functionDescriptor = functionDescriptor;
        }


        /// <summary>
        /// The tree shows the function image, while the component list entry below uses the toggle
        /// button image instead.
        /// </summary>
        public override string ImageSource
        {
            get { return FunctionImageSource; }
        }

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            // A function always yields a single button descriptor; there is no read-only or
            // read/write variant.
            return new FunctionButtonDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _functionDescriptor, new SerializableColor(), new SerializableColor());
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Only one component is offered for a function, and its list image is borrowed from
            // BooleanNode rather than FunctionImageSource.
            componentViewModels.Add(new ComponentListItemViewModel(FunctionButtonIdentifier,
                BooleanNode.ToggleButtonImageSource,
                toolboxItemFactory.Build(ToolParameterName, _functionDescriptor, CreateDefaultControlDescriptor())));
        }
    }
}
