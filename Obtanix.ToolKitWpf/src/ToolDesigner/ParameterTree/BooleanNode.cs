/*
 * Supplies, for a boolean parameter in the parameter tree, the control placed by default and the
 * entries offered in the component list. Default placement only calls addToParameterGroup, so the
 * control becomes a row of a parameter group: a read-only parameter gets the text row built by
 * NumericNode, a writable one a check box. The component list reuses NumericNode and EnumNode
 * builders for the text, enumeration, switchable image, switchable panel and trend chart entries
 * and adds its own check box, toggle button and LED. The read-only list is the writable list
 * without the check box and toggle button.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Parameter tree node of a boolean parameter: by default a check box in a parameter group (a
    /// read-only one shows the value as text); the component list also offers a toggle button, an
    /// LED, a drop-down list, switchable images and panels and a trend chart.
    /// </summary>
    public class BooleanNode : IDataTypeNode
    {
        /// <summary>
        /// Passed as the identifier of the matching component list entries built below.
        /// </summary>
        public const string CheckBoxIdentifier = "Check Box";
        public const string ToggleButtonIdentifier = "Toggle Button";
        public const string LedIdentifier = "LED";

        private readonly ParameterDescriptor _paramDescriptor;
        private readonly IDescriptorProvider _descriptorProvider;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Only the toggle button takes this font size; no other control built here sets one.
        /// </summary>
        private readonly SerializableFontSize _fontSize;
        /// <summary>
        /// Used only by the enumeration view entry, which is the one control here not placed in a
        /// parameter group.
        /// </summary>
        private readonly SerializableSize _defaultNongroupedSize;

        public BooleanNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider,
            IServiceProvider serviceProvider, SerializableFontSize fontSize, SerializableSize defaultNongroupedSize)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _descriptorProvider = descriptorProvider;
            _serviceProvider = serviceProvider;
            _fontSize = fontSize;
            _defaultNongroupedSize = defaultNongroupedSize;
        }

        public ToolParameterName ToolParameterName { get; }

        public string ImageResourceKey => "BooleanTreeXAML";

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // addToDescriptors goes unused: the read-only value is shown as a row handed to
            // addToParameterGroup.
            NumericNode.BuildParameterGroupReadOnlyDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider, addToParameterGroup);
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            addToParameterGroup(CreateCheckBox());
        }

        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            // The parameter's own IsReadOnly flag picks between the two default controls.
            if (_paramDescriptor.IsReadOnly)
            {
                CreateDefaultReadOnlyControlDescriptor(addToDescriptors, addToParameterGroup);
            }
            else
            {
                CreateDefaultReadWriteControlDescriptor(addToDescriptors, addToParameterGroup);
            }
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // The same text row used for default read-only placement is also the first entry of
            // this list.
            componentViewModels.Add(NumericNode.BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, _defaultNongroupedSize));
            componentViewModels.Add(BuildLedViewModel());
            componentViewModels.Add(EnumNode.BuildSwitchableImageViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(EnumNode.BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _serviceProvider));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            // Writable parameters still get the read-only text and enumeration entries, followed
            // by the check box and toggle button that the read-only list lacks.
            componentViewModels.Add(NumericNode.BuildParameterGroupReadOnlyViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider));
            componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, _defaultNongroupedSize));
            componentViewModels.Add(BuildCheckBoxViewModel());
            componentViewModels.Add(BuildToggleButtonViewModel());
            componentViewModels.Add(BuildLedViewModel());
            componentViewModels.Add(EnumNode.BuildSwitchableImageViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(EnumNode.BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, _descriptorProvider, _serviceProvider));
        }

        /// <summary>
        /// Each call builds a new descriptor, so every placement and every list entry owns its own
        /// check box.
        /// </summary>
        private CheckBoxViewDescriptor CreateCheckBox()
        {
            return new CheckBoxViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor, _descriptorProvider);
        }

        /// <summary>
        /// A check box stands in a parameter group, like the other grouped rows.
        /// </summary>
        private ComponentListItemViewModel BuildCheckBoxViewModel()
        {
            // The list entry holds a whole group with the check box as its only row, whereas
            // default placement passes the bare check box to addToParameterGroup.
            var parameterGroupDescriptor = new ParameterGroupDescriptor();
            parameterGroupDescriptor.AddChild(CreateCheckBox());
            return new ComponentListItemViewModel(CheckBoxIdentifier, "CheckBoxTreeXAML", parameterGroupDescriptor);
        }

        private ComponentListItemViewModel BuildToggleButtonViewModel()
        {
            // Unlike the check box and LED, the toggle button is offered on its own, without an
            // enclosing parameter group.
            return new ComponentListItemViewModel(ToggleButtonIdentifier, "ToggleButtonTreeXAML", new ToggleButtonDescriptor(ToolParameterName) { FontSize = _fontSize });
        }

        private ComponentListItemViewModel BuildLedViewModel()
        {
            // The LED is wrapped in a new group the same way as the check box entry.
            var parameterGroupDescriptor = new ParameterGroupDescriptor();
            parameterGroupDescriptor.AddChild(new LedViewDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor));
            return new ComponentListItemViewModel(LedIdentifier, "LedTreeXAML", parameterGroupDescriptor);
        }
    }
}
