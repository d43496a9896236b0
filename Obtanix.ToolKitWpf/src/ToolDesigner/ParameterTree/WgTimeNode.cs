/*
 * Supplies date-time content for parameter tree nodes, building DateTimeViewDescriptor controls in
 * read-only and editable forms and wrapping them as component list items. The tree node classes
 * reach it through IDataTypeNode; CreateDefaultControlDescriptor chooses by the parameter's
 * IsReadOnly flag, while the component lists give a read-only tree two items and a read-write tree
 * four. The grouped items reuse the same Build*Descriptor methods as the default descriptor, so
 * both stay alike, and only the ungrouped items carry the stored default size. Each call builds
 * new descriptors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class WgTimeNode : TreeViewItem, IDataTypeNode
    {
        /// <summary>
        /// Four labels for grouped and ungrouped items in each state; the editable ones carry no
        /// state suffix.
        /// </summary>
        private const string DateTimeReadOnlyIdentifier = "DateTime - Read Only";
        private const string DateTimeReadOnlyNoGroupingIdentifier = "DateTime - Read Only (No Grouping)";
        private const string DateTimeReadWriteIdentifier = "DateTime";
        private const string DateTimeReadWriteNoGroupingIdentifier = "DateTime (No Grouping)";

        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Used only by the ungrouped list items.
        /// </summary>
        private readonly SerializableSize _defaultNongroupedSize; 
 
        /// <summary>
        /// Stores its arguments unchecked; a null descriptor would surface later as a
        /// NullReferenceException in CreateDefaultControlDescriptor.
        /// </summary>
        public WgTimeNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, SerializableSize defaultNongroupedSize)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _defaultNongroupedSize = defaultNongroupedSize;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        /// <summary>
        /// Shared with the read-only list items; the editable items use their own
        /// ReadWriteDateTimeTreeXAML key.
        /// </summary>
        public string ImageResourceKey => "DateTimeTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadOnlyDescriptor(ToolParameterName, _paramDescriptor, addToParameterGroup);
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadWriteDescriptor(ToolParameterName, _paramDescriptor, addToParameterGroup);
        }

        /// <summary>
        /// For example a descriptor reporting IsReadOnly true gets the read-only view with
        /// UpdateContinuously set; otherwise it gets the editable view with ReadOnly false.
        /// </summary>
        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            if (_paramDescriptor.IsReadOnly)
            {
                CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
                return;
            }

            CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(BuildDateTimeViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, _defaultNongroupedSize));
        }

        // those included in a read/write tree
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // read write components
            componentViewModels.Add(BuildParameterGroupReadWriteViewModel(ToolParameterName, _paramDescriptor));
            // Editable pair first, then the same two read-only items
            // AddReadOnlyComponentsListItemViewModels adds, giving four items in that order.
            componentViewModels.Add(BuildDateTimeViewReadWriteViewModel(ToolParameterName, _paramDescriptor, _defaultNongroupedSize));

            // read only components
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(BuildDateTimeViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, _defaultNongroupedSize));
        }

        /// <summary>
        /// Ungrouped read-only item: UpdateContinuously and ReadOnly are set and the default size
        /// applied; no AutoSizeValue, unlike the string views.
        /// </summary>
        internal static ComponentListItemViewModel BuildDateTimeViewReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, SerializableSize defaultSize)
        {
            DateTimeViewDescriptor dateTimeViewDescriptor = new DateTimeViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                                            {
                                                                UpdateContinuously = true,
                                                                ReadOnly = true,
                                                                Size = defaultSize
                                                            };
            return new ComponentListItemViewModel(DateTimeReadOnlyNoGroupingIdentifier, "DateTimeTreeXAML", dateTimeViewDescriptor);
        }

        /// <summary>
        /// Wraps the descriptor from BuildParameterGroupReadOnlyDescriptor in a new
        /// ParameterGroupDescriptor; the callback's cast to Node throws InvalidCastException if the
        /// descriptor is not a Node.
        /// </summary>
        internal static ComponentListItemViewModel BuildParameterGroupReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            ParameterGroupDescriptor parameterGroupDescriptor = new ParameterGroupDescriptor();
            BuildParameterGroupReadOnlyDescriptor(toolParameterName, parameterDescriptor, controlDescriptor => parameterGroupDescriptor.AddChild((Node)controlDescriptor));
            return new ComponentListItemViewModel(DateTimeReadOnlyIdentifier, "DateTimeTreeXAML", parameterGroupDescriptor);
        }

        /// <summary>
        /// Used both for the default read-only descriptor and inside the grouped read-only item, so
        /// a change here affects both; no Size is set.
        /// </summary>
        internal static void BuildParameterGroupReadOnlyDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, Action<IControlDescriptor> addToParameterGroup)
        {
            DateTimeViewDescriptor dateTimeViewDescriptor = new DateTimeViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                                            {
                                                                UpdateContinuously = true,
                                                                ReadOnly = true
                                                            };
            addToParameterGroup(dateTimeViewDescriptor);
        }

        /// <summary>
        /// Ungrouped editable item: ReadOnly is set false explicitly and UpdateContinuously is left
        /// unset, with the default size applied.
        /// </summary>
        internal static ComponentListItemViewModel BuildDateTimeViewReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, SerializableSize defaultSize)
        {
            DateTimeViewDescriptor dateTimeViewDescriptor = new DateTimeViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                                            {
                                                                Size = defaultSize,
                                                                ReadOnly = false
                                                            };
            return new ComponentListItemViewModel(DateTimeReadWriteNoGroupingIdentifier, "ReadWriteDateTimeTreeXAML", dateTimeViewDescriptor);
        }

        /// <summary>
        /// Same wrapping as the read-only group, labelled DateTime and shown with the
        /// ReadWriteDateTimeTreeXAML image.
        /// </summary>
        internal static ComponentListItemViewModel BuildParameterGroupReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            ParameterGroupDescriptor parameterGroupDescriptor = new ParameterGroupDescriptor();
            BuildParameterGroupReadWriteDescriptor(toolParameterName, parameterDescriptor, controlDescriptor => parameterGroupDescriptor.AddChild((Node)controlDescriptor));
            return new ComponentListItemViewModel(DateTimeReadWriteIdentifier, "ReadWriteDateTimeTreeXAML", parameterGroupDescriptor);
        }

        /// <summary>
        /// Shared by the default editable descriptor and the grouped editable item; it only sets
        /// ReadOnly to false and passes the single descriptor to the callback.
        /// </summary>
        internal static void BuildParameterGroupReadWriteDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, Action<IControlDescriptor> addToParameterGroup)
        {
            DateTimeViewDescriptor dateTimeViewDescriptor = new DateTimeViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
                                                            {
                                                                ReadOnly = false
                                                            };
            addToParameterGroup(dateTimeViewDescriptor);
        }
    }
}
