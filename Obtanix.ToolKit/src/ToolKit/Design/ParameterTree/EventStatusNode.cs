/*
 * A tree node for an event-status parameter. It offers exactly one component, "Event Status",
 * built from an EventStatusControlDescriptor for the node's ToolParameterName and stored
 * descriptor. Dragging the node and choosing its list entry both go through
 * CreateDefaultControlDescriptor, so they produce the same kind of control.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class EventStatusNode : ComponentBuildingParameterTreeNode
    {
        private readonly EventStatusDescriptor _eventStatusDescriptor;
        /// <summary>
        /// The label shown for the single component list entry.
        /// </summary>
        public const string EventStatusIdentifier = "Event Status";
        /// <summary>
        /// The same image is used for the tree icon and for the list entry.
        /// </summary>
        public const string EventStatusImageSource = "/ToolKit;component/Images/Bell.png";
        
        public EventStatusNode(string name, ToolParameterName toolParameterName, EventStatusDescriptor eventStatusDescriptor,
            TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _eventStatusDescriptor = eventStatusDescriptor;
        }

        public override string ImageSource
        {
            get { return EventStatusImageSource; }
        }

        #region Overrides of ComponentBuildingParameterTreeNode

        /// <summary>
        /// A new descriptor is created on every call, so each placed control gets its own instance.
        /// </summary>
        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            return new EventStatusControlDescriptor(ToolParameterName, _eventStatusDescriptor);
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The toolbox item pairs the parameter name and descriptor with a fresh default
            // control.
            componentViewModels.Add(new ComponentListItemViewModel(EventStatusIdentifier, EventStatusImageSource, toolboxItemFactory.Build(ToolParameterName, _eventStatusDescriptor, CreateDefaultControlDescriptor())));
        }

        #endregion
    }
}
