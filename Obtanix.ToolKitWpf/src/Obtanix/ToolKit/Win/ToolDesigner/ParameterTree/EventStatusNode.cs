/*
 * Tree node for an event status parameter; it offers one component, an event status control, in
 * the component list. The default control and the toolbox item both come from
 * CreateDefaultControlDescriptor, so they are configured alike.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class EventStatusNode : ComponentBuildingParameterTreeNode
    {
        public const string EventStatusIdentifier = "Event Status";
        public const string EventStatusImageSource = "/ToolKit;component/Images/Bell.png";
        
        /// <summary>
        /// Kept here because the base receives only the parameter name, while the control
        /// descriptors need the full event status descriptor.
        /// </summary>
        private readonly EventStatusDescriptor _eventStatusDescriptor;

        public EventStatusNode(string name, ToolParameterName toolParameterName, EventStatusDescriptor eventStatusDescriptor,
            TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider,
            PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _eventStatusDescriptor = eventStatusDescriptor;
        }

        public override string ImageSource
        {
            get { return EventStatusImageSource; }
        }

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            return new EventStatusControlDescriptor(ToolParameterName, _eventStatusDescriptor);
        }

        /// <summary>
        /// Calls CreateDefaultControlDescriptor again, so the toolbox item gets its own new
        /// descriptor instead of sharing one.
        /// </summary>
        protected override void AddComponentsListItemViewModels(System.Collections.Generic.ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(new ComponentListItemViewModel(
                EventStatusIdentifier, 
                EventStatusImageSource, 
                toolboxItemFactory.Build(ToolParameterName, _eventStatusDescriptor, CreateDefaultControlDescriptor())));
        }
    }
}
