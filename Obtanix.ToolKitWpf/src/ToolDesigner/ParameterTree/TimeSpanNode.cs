/*
 * Supplies timespan content for parameter tree nodes and offers only read-only views: every
 * default-descriptor request and both component lists end in the read-only path. The default
 * descriptor and the grouped item come from NumericNode.BuildParameterGroupReadOnlyDescriptor,
 * while the ungrouped item is a NumericViewDescriptor built here with the stored default size.
 * Unlike the string and date-time nodes it also keeps an IDescriptorProvider, which it passes to
 * both numeric builders.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class TimeSpanNode : TreeViewItem, IDataTypeNode
    {
        /// <summary>
        /// Only two item labels exist because no editable variant is built; neither says Read Only
        /// even though both items are read-only.
        /// </summary>
        private const string TimeSpanIdentifier = "Timespan";
        private const string TimeSpanNoGroupingIdentifier = "Timespan (No Grouping)";

        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Needed by NumericViewDescriptor and by NumericNode's builder; the string and date-time
        /// nodes have no such field.
        /// </summary>
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly SerializableSize _defaultNongroupedSize; 
 
        public TimeSpanNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider, SerializableSize defaultNongroupedSize)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _descriptorProvider = descriptorProvider;
            _defaultNongroupedSize = defaultNongroupedSize;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageResourceKey => "TimeSpanTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            NumericNode.BuildParameterGroupReadOnlyDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider, addToParameterGroup);
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);   // NOTE: read write timespan doesn't exist
        }

        /// <summary>
        /// Does not consult _paramDescriptor.IsReadOnly, so a timespan parameter gets the read-only
        /// descriptor whatever its flag says.
        /// </summary>
        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);   // NOTE: read write timespan doesn't exist
        }

        /// <summary>
        /// Two items, grouped then ungrouped; a read-write tree receives exactly these same two
        /// through AddReadWriteComponentsListItemViewModels.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(BuildReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _defaultNongroupedSize));
        }

        // those included in a read/write tree
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // read write components -- NOTE: read write timespan doesn't exist
            AddReadOnlyComponentsListItemViewModels(componentViewModels);
        }

        /// <summary>
        /// Sets UpdateContinuously, ReadOnly and the default size but, unlike the string views, no
        /// AutoSizeValue; both list items use TimeSpanTreeXAML, the same key as ImageResourceKey.
        /// </summary>
        private static ComponentListItemViewModel BuildReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, SerializableSize defaultSize)
        {
            NumericViewDescriptor numericViewDescriptor = new NumericViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor, descriptorProvider)
                                                          {
                                                              UpdateContinuously = true,
                                                              ReadOnly = true,
                                                              Size = defaultSize
                                                          }; 
            return new ComponentListItemViewModel(TimeSpanNoGroupingIdentifier, "TimeSpanTreeXAML", numericViewDescriptor);
        }

        /// <summary>
        /// Puts NumericNode's read-only descriptor into a new ParameterGroupDescriptor through a
        /// callback that casts each control descriptor to Node; a descriptor that is not a Node
        /// would throw InvalidCastException.
        /// </summary>
        private static ComponentListItemViewModel BuildParameterGroupReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            ParameterGroupDescriptor parameterGroupDescriptor = new ParameterGroupDescriptor();
            NumericNode.BuildParameterGroupReadOnlyDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, controlDescriptor => parameterGroupDescriptor.AddChild((Node)controlDescriptor));
            return new ComponentListItemViewModel(TimeSpanIdentifier, "TimeSpanTreeXAML", parameterGroupDescriptor);
        }
    }
}
