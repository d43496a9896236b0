/*
 * Tree node for a function parameter, offering a single Function Button component. The button
 * descriptor is built from the parameter name and the function descriptor, both for the default
 * control and for the toolbox item.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class FunctionNode : ComponentBuildingParameterTreeNode
    {
        public const string FunctionButtonIdentifier = "Function Button";
        public const string FunctionImageSource = "/ToolKit;component/Images/Function.png";
        /// <summary>
        /// Held for the button descriptor and the toolbox item; the base class receives only the
        /// parameter name.
        /// </summary>
        private readonly FunctionDescriptor _functionDescriptor;

        public override string ImageSource
        {
            get { return FunctionImageSource; }
        }

        public FunctionNode(string name, ToolParameterName toolParameterName, FunctionDescriptor functionDescriptor, TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory) : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _functionDescriptor = functionDescriptor;
        }
        
        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            return new FunctionButtonDescriptor(ToolParameterName, _functionDescriptor);
        }

        /// <summary>
        /// The list entry uses the toggle button icon, not FunctionImageSource, which is the node's
        /// own icon in the tree. A new descriptor is built on each call.
        /// </summary>
        protected override void AddComponentsListItemViewModels(System.Collections.Generic.ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(new ComponentListItemViewModel(FunctionButtonIdentifier, "/ToolKit;component/Images/ToggleButton.png", toolboxItemFactory.Build(ToolParameterName, _functionDescriptor, CreateDefaultControlDescriptor())));
        } 
    }
}
