/*
 * The data-type node used for integer, float and fixed-real parameters. It chooses a default
 * control by the parameter's IsReadOnly flag and fills the component list with text views, gauges
 * and charts. Most controls are NumericViewDescriptor instances configured through
 * UpdateContinuously and ReadOnly. The grouped variants wrap them in ParameterGroupRow.Of, and the
 * "No Grouping" variants leave them bare. The internal static builders take the name, descriptor
 * and ToolboxItemFactory as arguments, so they need no node instance. The round-gauge and up/down
 * builders are instance methods that use this node's own fields.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class NumericNode : IDataTypeNode
    {
        /// <summary>
        /// These are the labels shown in the component list. Each "(No Grouping)" label marks the
        /// variant whose NumericViewDescriptor is not wrapped in ParameterGroupRow.
        /// </summary>
        public const string TextReadOnlyIdentifier = "Text - Read Only";
        public const string TextReadOnlyNoGroupingIdentifier = "Text - Read Only (No Grouping)";
        public const string TextReadWriteIdentifier = "Text";
        public const string TextReadWriteNoGroupingIdentifier = "Text (No Grouping)";
        public const string TextWithUpDownButtonsIdentifier = "Text with Up/Down Buttons";
        public const string TrendChartIdentifier = "Trend Chart";
        public const string BarChartIdentifier = "Bar Chart";
        public const string RoundGaugeIdentifier = "Round Gauge";
        /// <summary>
        /// TextImageSource marks the read-write text entries. NumberImageSource marks the read-only
        /// text entries and is also the default tree icon.
        /// </summary>
        public const string TextImageSource = "/ToolKit;component/Images/Text.png";
        public const string NumberImageSource = "/ToolKit;component/Images/Number.png";
        public const string TextWithUpDownButtonsImageSource = "/ToolKit;component/Images/SpinEdit.png";
        public const string TrendChartImageSource = "/ToolKit;component/Images/Trend.png";
        public const string BarChartImageSource = "/ToolKit;component/Images/Bar.png";
        public const string RoundGaugeImageSource = "/ToolKit;component/Images/Gauge.png";

        private readonly ParameterDescriptor _paramDescriptor;
        private readonly IDescriptorProvider _descriptorProvider;

        public NumericNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _descriptorProvider = descriptorProvider;
        }

        public ToolParameterName ToolParameterName { get; private set; }
        /// <summary>
        /// Returns Enum.png when the data type is an EnumeratedIntegerDescriptor, and Number.png
        /// for every other data type.
        /// </summary>
        public virtual string ImageSource
        {
            get
            {
                if (_paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                    return "/ToolKit;component/Images/Enum.png";
                
                return NumberImageSource;
            }
        }

        #region IDataTypeNode Members

        /// <summary>
        /// The parameter's IsReadOnly flag decides which of the two grouped defaults is returned.
        /// </summary>
        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            if (_paramDescriptor.IsReadOnly)
            {
                return CreateDefaultReadOnlyControlDescriptor();
            }
            return CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // Read-only views refresh continuously and block editing. These are the same settings
            // BuildTextReadOnlyViewModel uses.
            return ParameterGroupRow.Of(new NumericViewDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider)
                {
                    UpdateContinuously = true,
                    ReadOnly = true
                });
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // The read-write default turns off continuous updates while editing is allowed,
            // matching BuildTextReadWriteViewModel.
            return ParameterGroupRow.Of(new NumericViewDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider)
                {
                    UpdateContinuously = false,
                    ReadOnly = false
                });
        }

        /// <summary>
        /// Adds five entries in this order: grouped text, ungrouped text, round gauge, trend chart
        /// and bar chart. Read-only parameters get no editable or up/down variants.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(BuildTextReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildNumericViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildRoundGaugeViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildBarChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        }

        /// <summary>
        /// Adds eight entries. The editable grouped and ungrouped text come first, then the
        /// read-only text pair, the up/down variant, the gauge and the two charts, so a writable
        /// parameter can also be placed as a display-only view.
        /// </summary>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(BuildTextReadWriteViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildNumericViewReadWriteViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildTextReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildNumericViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildTextWithUpDownButtonsViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildRoundGaugeViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildBarChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        }
        #endregion

        /// <summary>
        /// Being static, this takes the descriptor provider from the ToolboxItemFactory rather than
        /// from a node field.
        /// </summary>
        internal static ComponentListItemViewModel BuildTextReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            ToolboxItemFactory toolboxItemFactory)
        {
            var descriptor = ParameterGroupRow.Of(new NumericViewDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider)
            {
                UpdateContinuously = true,
                ReadOnly = true
            });
            return new ComponentListItemViewModel(TextReadOnlyIdentifier, NumberImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, descriptor));
        }

        internal static ComponentListItemViewModel BuildTextReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            ToolboxItemFactory toolboxItemFactory)
        {
            var descriptor = ParameterGroupRow.Of(new NumericViewDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider)
            {
                UpdateContinuously = false,
                ReadOnly = false
            });
            return new ComponentListItemViewModel(TextReadWriteIdentifier, TextImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, descriptor));
        }

        /// <summary>
        /// This matches the grouped read-write text control, with AllowFastIncrement added for the
        /// up/down buttons. Unlike the static builders, it reads the node's own name, descriptor
        /// and provider.
        /// </summary>
        private ComponentListItemViewModel BuildTextWithUpDownButtonsViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            var descriptor = ParameterGroupRow.Of(new NumericViewDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider)
            {
                UpdateContinuously = false,
                ReadOnly = false,
                AllowFastIncrement = true
            });
            return new ComponentListItemViewModel(TextWithUpDownButtonsIdentifier, TextWithUpDownButtonsImageSource, toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, descriptor));
        }

        internal static ComponentListItemViewModel BuildNumericViewReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            ToolboxItemFactory toolboxItemFactory)
        {
            // This is the same read-only configuration as BuildTextReadOnlyViewModel, without the
            // ParameterGroupRow wrapper.
            var descriptor = new NumericViewDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider)
            {
                UpdateContinuously = true,
                ReadOnly = true
            };
            return new ComponentListItemViewModel(TextReadOnlyNoGroupingIdentifier, NumberImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, descriptor));
        }

        internal static ComponentListItemViewModel BuildNumericViewReadWriteViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            ToolboxItemFactory toolboxItemFactory)
        {
            // This is the ungrouped counterpart of BuildTextReadWriteViewModel, with the same
            // flags.
            var descriptor = new NumericViewDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider)
            {
                UpdateContinuously = false,
                ReadOnly = false
            };
            return new ComponentListItemViewModel(TextReadWriteNoGroupingIdentifier, TextImageSource, toolboxItemFactory.Build(toolParameterName, parameterDescriptor, descriptor));
        }

        private ComponentListItemViewModel BuildRoundGaugeViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            // The gauge panel is identified by the application-wide default identifier for this
            // node's parameter name.
            return new ComponentListItemViewModel(RoundGaugeIdentifier, RoundGaugeImageSource, toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new RoundGaugePanelDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor, _descriptorProvider)));
        }

        internal static ComponentListItemViewModel BuildTrendChartViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // The trend chart takes a DataLogProvider fetched from the ToolboxItemFactory as a
            // service and cast to that type.
            return new ComponentListItemViewModel(TrendChartIdentifier, TrendChartImageSource,
                                                  toolboxItemFactory.Build(toolParameterName, parameterDescriptor,
                                                                           new TrendChartDescriptor(toolParameterName, parameterDescriptor,
                                                                                                    (DataLogProvider)toolboxItemFactory.GetService(typeof(DataLogProvider)), 
                                                                                                    toolboxItemFactory.DescriptorProvider)));
        }

        internal static ComponentListItemViewModel BuildBarChartViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // The bar chart needs only the parameter name, the descriptor and the factory's
            // descriptor provider.
            return new ComponentListItemViewModel(BarChartIdentifier, BarChartImageSource,
                                                  toolboxItemFactory.Build(toolParameterName, parameterDescriptor,
                                                                           new BarChartDescriptor(toolParameterName, parameterDescriptor, toolboxItemFactory.DescriptorProvider)));
        }
    }
}
