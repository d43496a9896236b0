/*
 * Represents an event-status parameter in the designer tree. Its single control is an
 * EventStatusControlDescriptor built from the parameter name and event-status descriptor, used
 * both for dragging and for the component list. Read-only and read-write requests yield the same
 * control, and it goes to the top-level descriptors, not a parameter group.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class EventStatusNode : System.Windows.Controls.TreeViewItem, IDataTypeNode
    {
        private const string EventStatusIdentifier = "Event Status";
        private readonly EventStatusDescriptor _eventStatusDescriptor;

        public EventStatusNode(ToolParameterName toolParameterName, EventStatusDescriptor eventStatusDescriptor)
        {
            ToolParameterName = toolParameterName;
            _eventStatusDescriptor = eventStatusDescriptor;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public String ImageResourceKey => "BellTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // Added at top level, so AddDefaultDescriptors shifts it down by the summed heights of
            // the controls already collected. For example, after one control 40 high, its Y grows
            // by 40.
            addToDescriptors(new EventStatusControlDescriptor(ToolParameterName, _eventStatusDescriptor));
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            addToDescriptors(new EventStatusControlDescriptor(ToolParameterName, _eventStatusDescriptor));
        }

        /// <summary>
        /// Routing the default to the read-only path changes nothing, since both paths build the
        /// same descriptor.
        /// </summary>
        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
        }
        
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // Each call makes a new descriptor, so list entries do not share one.
            componentViewModels.Add(new ComponentListItemViewModel(EventStatusIdentifier, "BellTreeXAML", new EventStatusControlDescriptor(ToolParameterName, _eventStatusDescriptor)));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(new ComponentListItemViewModel(EventStatusIdentifier, "BellTreeXAML", new EventStatusControlDescriptor(ToolParameterName, _eventStatusDescriptor)));
        }
    }
}
