/*
 * Represents an enumerated parameter in the designer tree and supplies the controls that can show
 * it. Dragging the node creates one EnumerationViewDescriptor, read-only or writable according to
 * the parameter descriptor's IsReadOnly, and passes it only to the parameter-group callback, so
 * enumerations dropped together share one group. The component list offers grouped and ungrouped
 * enumeration views, plus a switchable image, a switchable panel and a trend chart from
 * NumericNode. The list entries and the drag defaults both go through the internal static group
 * builders, so a change there affects both.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class EnumNode : System.Windows.Controls.TreeViewItem, IDataTypeNode
    {
        /// <summary>
        /// Display names for list entries: the first labels the grouped writable view and the
        /// second labels the ungrouped writable view.
        /// </summary>
        public const string EnumerationIdentifier = "Drop-Down List";
        public const string EnumerationNoGroupingIdentifier = "Drop-Down List (No Grouping)";
        public const string DataGridIdentifier = "Data Grid";
        /// <summary>
        /// The nongrouped size applies only to the two ungrouped enumeration views. The descriptor
        /// and service providers are kept only to build the trend chart entry.
        /// </summary>
        public EnumNode(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider,SerializableSize defaultNongroupedSize)
        {
            ToolParameterName = toolParameterName;
            _parameterDescriptor = parameterDescriptor;
            _descriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;
            _defaultNongroupedSize = defaultNongroupedSize;
        }

        public ToolParameterName ToolParameterName { get; }

        public string ImageResourceKey => "EnumerationTreeXAML";

        /// <summary>
        /// Neither branch calls addToDescriptors, so in AddDefaultDescriptors the control always
        /// ends up inside the shared parameter group. Dragging two enumerations gives one group
        /// holding two views and a single top-level entry.
        /// </summary>
        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            if (_parameterDescriptor.IsReadOnly)
            {
                CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
            }
            else
            {
                CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
            }
        }

        /// <summary>
        /// Leaves ReadOnly and UpdateContinuously at whatever EnumerationViewDescriptor's
        /// constructor sets, unlike the ungrouped read-only builder, which sets both explicitly.
        /// </summary>
        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadOnlyDescriptor(ToolParameterName, _parameterDescriptor, addToParameterGroup);
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadWriteDescriptor(ToolParameterName, _parameterDescriptor, addToParameterGroup);
        }

        /// <summary>
        /// Adds five entries in display order: grouped read-only, ungrouped read-only, switchable
        /// image, switchable panel and trend chart.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _parameterDescriptor));
            componentViewModels.Add(BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _parameterDescriptor,_defaultNongroupedSize));
            componentViewModels.Add(BuildSwitchableImageViewModel(ToolParameterName, _parameterDescriptor));
            componentViewModels.Add(BuildSwitchablePanelViewModel(ToolParameterName, _parameterDescriptor));
            // The trend chart builder lives on NumericNode and is the only user of the descriptor
            // and service providers held here.
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _parameterDescriptor, _descriptorProvider, _serviceProvider));
        }

        /// <summary>
        /// Adds seven entries. The two read-only views come first even for writable parameters,
        /// followed by the grouped and ungrouped writable views and the same three shared entries.
        /// </summary>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _parameterDescriptor));
            componentViewModels.Add(BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _parameterDescriptor,_defaultNongroupedSize));
            componentViewModels.Add(BuildParameterGroupReadWriteViewModel(ToolParameterName, _parameterDescriptor));
            componentViewModels.Add(BuildEnumerationViewViewModel(ToolParameterName, _parameterDescriptor, _defaultNongroupedSize));
            componentViewModels.Add(BuildSwitchableImageViewModel(ToolParameterName, _parameterDescriptor));
            componentViewModels.Add(BuildSwitchablePanelViewModel(ToolParameterName, _parameterDescriptor));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _parameterDescriptor, _descriptorProvider, _serviceProvider));
        }
        /// <summary>
        /// Ungrouped read-only view: ReadOnly and UpdateContinuously are both true and the size is
        /// fixed to the given default. It reuses the number icon key, not the enumeration one.
        /// </summary>
        internal static ComponentListItemViewModel BuildEnumerationViewReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,SerializableSize defaultSize)
        {
            // DefaultParameterIdentifier is called on each build, so every descriptor gets its own
            // result for the parameter name.
            var descriptor = new EnumerationViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
            {
                ReadOnly = true,
                UpdateContinuously = true,
                Size=defaultSize
            };
            return new ComponentListItemViewModel("Text - Read Only (No Grouping)", "NumberTreeXAML", descriptor);
        }

        /// <summary>
        /// Collects the descriptor into a new group through the callback. The cast to Node requires
        /// EnumerationViewDescriptor to derive from Node; otherwise an InvalidCastException is
        /// thrown before AddChild runs.
        /// </summary>
        internal static ComponentListItemViewModel BuildParameterGroupReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            var parameterGroupDescriptor = new ParameterGroupDescriptor();
            BuildParameterGroupReadOnlyDescriptor(toolParameterName, parameterDescriptor, (controlDescriptor) => parameterGroupDescriptor.AddChild((Node)controlDescriptor));
            return new ComponentListItemViewModel("Text - Read Only", "NumberTreeXAML", parameterGroupDescriptor);
        }

        internal static void BuildParameterGroupReadOnlyDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, Action<IControlDescriptor> addToParameterGroup)
        {
            var enumerationViewDescriptor = new EnumerationViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor);

            addToParameterGroup(enumerationViewDescriptor);
        }

        /// <summary>
        /// Ungrouped writable view with the fixed default size. UpdateContinuously is false here,
        /// while the ungrouped read-only view sets it to true.
        /// </summary>
        internal static ComponentListItemViewModel BuildEnumerationViewViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,SerializableSize defaultSize)
        {
            var descriptor = new EnumerationViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
            {
                ReadOnly = false,
                UpdateContinuously = false,
                Size=defaultSize
            };
            return new ComponentListItemViewModel(EnumerationNoGroupingIdentifier, "EnumerationTreeXAML", descriptor);
        }

        internal static ComponentListItemViewModel BuildParameterGroupReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            var parameterGroupDescriptor = new ParameterGroupDescriptor();
            BuildParameterGroupReadWriteDescriptor(toolParameterName, parameterDescriptor, (controlDescriptor) => parameterGroupDescriptor.AddChild((Node)controlDescriptor));
            return new ComponentListItemViewModel(EnumerationIdentifier, "EnumerationTreeXAML", parameterGroupDescriptor);
        }

        /// <summary>
        /// The writable variant sets UpdateContinuously and ReadOnly to false explicitly and leaves
        /// Size unset, unlike the ungrouped builders.
        /// </summary>
        internal static void BuildParameterGroupReadWriteDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, Action<IControlDescriptor> addToParameterGroup)
        {
            var enumerationViewDescriptor = new EnumerationViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor)
            {
                UpdateContinuously = false,
                ReadOnly = false
            };

            addToParameterGroup(enumerationViewDescriptor);
        }

        /// <summary>
        /// The switchable image and panel descriptors take the parameter directly, with no default
        /// identifier and no size.
        /// </summary>
        internal static ComponentListItemViewModel BuildSwitchableImageViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            return new ComponentListItemViewModel("Switchable Image", "ImagesTreeXAML", new SwitchableImageDescriptor(toolParameterName, parameterDescriptor));
        }

        internal static ComponentListItemViewModel BuildSwitchablePanelViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            return new ComponentListItemViewModel("Switchable Panel", "PanelsTreeXAML", new SwitchablePanelViewDescriptor(toolParameterName, parameterDescriptor));
        }
        private readonly ParameterDescriptor _parameterDescriptor;
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly SerializableSize _defaultNongroupedSize;
    }
}
