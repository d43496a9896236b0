/*
 * Represents one numeric parameter as an item of the designer's parameter tree and turns it into
 * the control descriptors the designer can place for it. The instance methods pass the node's
 * stored parameter name, descriptor, descriptor provider, service provider and ungrouped size to
 * the internal static builders, which other code can also call directly. Each builder creates one
 * descriptor (numeric text, round gauge, trend chart, bar chart or data grid) and names it with
 * the application's default identifier for the parameter. It picks the number format through
 * GetDefaultNumberFormat and, for list entries, wraps the descriptor with a display label and an
 * image resource key. Defaults are read from WpfApplicationProperties.Singleton at the moment each
 * builder runs.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.ToolGraph;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class NumericNode : System.Windows.Controls.TreeViewItem, IDataTypeNode
    {
        /// <summary>
        /// Display labels for the component list entries; each builder below pairs one of them with
        /// its descriptor. The up/down label is private and is used only by
        /// BuildParameterGroupUpDownButtonsViewModel.
        /// </summary>
        private const string TextWithUpDownButtonsIdentifier = "Text with Up/Down Buttons";
        public const string TextReadOnlyIdentifier = "Text - Read Only";
        public const string TextReadOnlyNoGroupingIdentifier = "Text - Read Only (No Grouping)";
        public const string TextReadWriteIdentifier = "Text";
        public const string TextReadWriteNoGroupingIdentifier = "Text (No Grouping)";
        public const string TrendChartIdentifier = "Trend Chart";
        public const string BarChartIdentifier = "Bar Chart";
        public const string RoundGaugeIdentifier = "Round Gauge";
        public const string DataGridIdentifier = "Data Grid";
        private readonly ParameterDescriptor _paramDescriptor;
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Size applied only to the ungrouped (no grouping) text entries; the grouped entries and
        /// the charts leave their size unset here.
        /// </summary>
        private readonly SerializableSize _defaultNongroupedSize;

        /// <summary>
        /// Only stores its arguments; nothing is built until one of the Create or Add methods runs,
        /// so the application defaults in effect at that call are the ones used.
        /// </summary>
        public NumericNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, 
            IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider, SerializableSize defaultNongroupedSize)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _descriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;
            _defaultNongroupedSize = defaultNongroupedSize;
        }

        public ToolParameterName ToolParameterName
        {
            get; 
            private set;
        }

        public string ImageResourceKey
        {
            get
            {
                // Enumerated integer parameters get the enum icon; every other data type, float
                // and fixed real included, gets the number icon.
                return _paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor 
                    ? "EnumTreeXAML"
                    : "NumberTreeXAML";
            }
        }

        /// <summary>
        /// The grouped read-only text descriptor is handed only to addToParameterGroup;
        /// addToDescriptors is not called.
        /// </summary>
        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadOnlyDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider, addToParameterGroup);
        }

        /// <summary>
        /// Same as the read-only case but with an editable text descriptor; passing false keeps the
        /// slow and fast increment buttons off.
        /// </summary>
        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            BuildParameterGroupReadWriteDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider, false, addToParameterGroup);
        }

        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // The parameter descriptor's IsReadOnly flag decides which of the two default
            // descriptors is produced.
            if (_paramDescriptor.IsReadOnly)
            {
                CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
            }
            else
            {
                CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
            }
        }

        /// <summary>
        /// Appends five entries in a fixed order: grouped text, ungrouped text, round gauge, trend
        /// chart and bar chart, with both text entries read-only. They are added to whatever the
        /// collection already holds, with no check for duplicates.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(BuildNumericViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _defaultNongroupedSize));
            componentViewModels.Add(BuildRoundGaugeViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _serviceProvider));
            componentViewModels.Add(BuildBarChartViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
        }

        /// <summary>
        /// Appends eight entries: editable grouped and ungrouped text first, then the two read-only
        /// text variants, then grouped text with up/down buttons and the three charts. A writable
        /// parameter can therefore still be placed as a read-only display.
        /// </summary>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(BuildParameterGroupReadWriteViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(BuildNumericViewReadWriteViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _defaultNongroupedSize));
            componentViewModels.Add(BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(BuildNumericViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _defaultNongroupedSize));
            componentViewModels.Add(BuildParameterGroupUpDownButtonsViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(BuildRoundGaugeViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _serviceProvider));
            componentViewModels.Add(BuildBarChartViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
        }

        /// <summary>
        /// Standalone read-only text: UpdateContinuously is on and the given size is applied.
        /// Unlike the grouped variant, it is not wrapped in a ParameterGroupDescriptor, and it
        /// carries the no-grouping label.
        /// </summary>
        internal static ComponentListItemViewModel BuildNumericViewReadOnlyViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, SerializableSize defaultSize)
        {
            var descriptor = new NumericViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor, descriptorProvider)
            {
                NumberFormat = GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor),
                UpdateContinuously = true,
                ReadOnly = true,
                Size = defaultSize
            };
            return new ComponentListItemViewModel(TextReadOnlyNoGroupingIdentifier, "NumberTreeXAML", descriptor);
        }

        internal static ComponentListItemViewModel BuildParameterGroupReadOnlyViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            // Grouped variant: an empty ParameterGroupDescriptor that receives the text descriptor
            // as its only child through the callback below.
            var descriptor = new ParameterGroupDescriptor();

            BuildParameterGroupReadOnlyDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, controlDescriptor => descriptor.AddChild(controlDescriptor));
            return new ComponentListItemViewModel(TextReadOnlyIdentifier, "NumberTreeXAML", descriptor);
        }

        internal static void BuildParameterGroupReadOnlyDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            IDescriptorProvider descriptorProvider, Action<IControlDescriptor> addToParameterGroup)
        {
            // Only NumberFormat is set; ReadOnly, UpdateContinuously and Size keep whatever
            // defaults NumericViewDescriptor gives them, unlike the explicit settings in the
            // read-write builder.
            var descriptor = new NumericViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName,
                parameterDescriptor, descriptorProvider)
            {
                NumberFormat = GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor)
            };
            addToParameterGroup(descriptor);
        }

        internal static ComponentListItemViewModel BuildNumericViewReadWriteViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, SerializableSize defaultSize)
        {
            // Editable standalone text: values are not updated continuously and the ungrouped size
            // is applied. Its list entry uses the TextTreeXAML icon instead of the number icon
            // used by the other text entries.
            var descriptor = new NumericViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor, descriptorProvider)
            {
                NumberFormat = GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor),
                UpdateContinuously = false,
                ReadOnly = false,
                Size = defaultSize
            };
            return new ComponentListItemViewModel(TextReadWriteNoGroupingIdentifier, "TextTreeXAML", descriptor);
        }

        internal static ComponentListItemViewModel BuildParameterGroupReadWriteViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            // Same wrapping as the read-only group, but the child is editable and has no increment
            // buttons.
            var node = new ParameterGroupDescriptor();

            BuildParameterGroupReadWriteDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, false,
                controlDescriptor => node.AddChild(controlDescriptor));
            return new ComponentListItemViewModel(TextReadWriteIdentifier, "NumberTreeXAML", node);
        }

        internal static void BuildParameterGroupReadWriteDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            IDescriptorProvider descriptorProvider, bool showUpDownButtons, Action<IControlDescriptor> addToParameterGroup)
        {
            // showUpDownButtons sets AllowSlowIncrement and AllowFastIncrement together; callers
            // pass false for plain editable text and true for the up/down entry.
            var descriptor = new NumericViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName,
                parameterDescriptor, descriptorProvider)
            {
                NumberFormat = GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor),
                AllowSlowIncrement = showUpDownButtons,
                AllowFastIncrement = showUpDownButtons,
                UpdateContinuously = false,
                ReadOnly = false
            };
            addToParameterGroup(descriptor);
        }

        internal static ComponentListItemViewModel BuildParameterGroupUpDownButtonsViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            var node = new ParameterGroupDescriptor();

            // Passing true turns on both increment kinds; apart from that, only its label and
            // SpinEditTreeXAML icon set this entry apart from the plain editable group.
            BuildParameterGroupReadWriteDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, true,
                controlDescriptor => node.AddChild(controlDescriptor));
            return new ComponentListItemViewModel(TextWithUpDownButtonsIdentifier, "SpinEditTreeXAML", node);
        }

        internal static ComponentListItemViewModel BuildRoundGaugeViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            var descriptor = new RoundGaugePanelDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), 
                toolParameterName, parameterDescriptor, descriptorProvider)
            {
                NumberFormat = GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor)
            };
            return new ComponentListItemViewModel(RoundGaugeIdentifier, "GaugeTreeXAML", descriptor);
        }

        internal static ComponentListItemViewModel BuildTrendChartViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            // The trend chart takes its settings as constructor arguments: interpolation, sample
            // display, legend and scale position all come from the application defaults. The
            // legend is passed as the result of DeepCopy on the shared default configuration. This
            // is the only builder that uses the service provider parameter.
            var descriptor = new TrendChartDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), 
                toolParameterName, parameterDescriptor, descriptorProvider, 
                GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor),
                WpfApplicationProperties.Singleton.AnalogPlotLinearInterpolationOnByDefault,
                WpfApplicationProperties.Singleton.ShowPlotSamplesByDefault,
                WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration.DeepCopy(),
                WpfApplicationProperties.Singleton.DefaultPlotScalePosition);

            return new ComponentListItemViewModel(TrendChartIdentifier, "TrendChartTreeXAML", descriptor);
        }

        internal static ComponentListItemViewModel BuildBarChartViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            var descriptor = new BarChartDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor, descriptorProvider)
            {
                NumberFormat = GetDefaultNumberFormat(parameterDescriptor.DataTypeDescriptor)
            };
            return new ComponentListItemViewModel(BarChartIdentifier, "BarChartTreeXAML", descriptor);
        }

        internal static ComponentListItemViewModel BuildDataGridViewModel(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, IDescriptorProvider descriptorProvider)
        {
            // The grid receives the result of DeepCopy on the default columns configuration, while
            // the row factory below is handed the shared default configuration itself.
            var descriptor = new DataGridDescriptor(WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration.DeepCopy());

            // A single row is built for the parameter; the factory gets the identifier as text and
            // GetDefaultNumberFormat as a delegate rather than an already computed format.
            descriptor.AddChild(DataGridRowDescriptorFactory.BuildDataGridRowDescriptor(toolParameterName, parameterDescriptor,
                descriptorProvider, WpfApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName).ToString(), GetDefaultNumberFormat,
                WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration));
            return new ComponentListItemViewModel(DataGridIdentifier, "DataGridTreeXAML", descriptor);
        }

        internal static NumberFormat GetDefaultNumberFormat(IDataTypeDescriptor dataTypeDescriptor)
        {
            // Float and fixed-real types use the application's configured default format. Any
            // other type gets NumberFormat.Auto, and so does a null descriptor, because "is" is
            // false for null.
            return (dataTypeDescriptor is FloatDescriptor || dataTypeDescriptor is FixedRealDescriptor)
                ? WpfApplicationProperties.Singleton.DefaultNumberFormat
                : NumberFormat.Auto;
        }
    }
}
