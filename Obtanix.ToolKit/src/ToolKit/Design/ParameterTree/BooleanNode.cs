/*
 * Describes a boolean parameter in the designer's parameter tree: it picks the default control and
 * fills the toolbox list with the components that can show or edit the value. Read-only parameters
 * default to a continuously updating, read-only numeric view, and writable ones to a check box;
 * each is wrapped by ParameterGroupRow.Of. The component lists reuse static builders on
 * NumericNode and EnumNode for the text, enumeration, image, switchable panel and trend chart
 * entries, and add this class's own check box, toggle button and LED entries. The descriptor
 * provider given at construction goes to the numeric view and check box descriptors.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents a boolean node in the tree.
    /// </summary>
    public class BooleanNode : IDataTypeNode
    {
        /// <summary>
        /// Defines the identifier string for a check box component.
        /// </summary>
        public const string CheckBoxIdentifier = "Check Box";

        /// <summary>
        /// Defines the identifier string for a toggle button component.
        /// </summary>
        public const string ToggleButtonIdentifier = "Toggle Button";

        /// <summary>
        /// Defines the identifier string for a LED component.
        /// </summary>
        public const string LedIdentifier = "LED";

        /// <summary>
        /// Defines the image source for a toggle button component.
        /// </summary>
        public const string ToggleButtonImageSource = "/ToolKit;component/Images/ToggleButton.png";

        /// <summary>
        /// Defines the image source for a boolean node.
        /// </summary>
        public const string BooleanImageSource = "/ToolKit;component/Images/Boolean.png";

        /// <summary>
        /// Defines the image source for a check box component.
        /// </summary>
        public const string CheckBoxImageSource = "/ToolKit;component/Images/CheckBox.png";

        /// <summary>
        /// Defines the image source for a LED component.
        /// </summary>
        public const string LedImageSource = "/ToolKit;component/Images/LED.png";

        /// <summary>
        /// Stores the parameter descriptor.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Passed to the numeric view and check box descriptors; the LED and toggle button
        /// descriptors are built without it.
        /// </summary>
        private readonly IDescriptorProvider _descriptorProvider;

        public BooleanNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _descriptorProvider = descriptorProvider;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageSource
        {
            get { return BooleanImageSource; }
        }

        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            // IsReadOnly on the parameter descriptor decides the default: true gives the read-only
            // numeric view and false gives the check box.
            return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // UpdateContinuously and ReadOnly are both set, so a read-only boolean shows as a live
            // value that cannot be edited.
            return ParameterGroupRow.Of(new NumericViewDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider)
                       {
                           UpdateContinuously = true,
                           ReadOnly = true
                       });
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // The check box takes the default parameter identifier from
            // ApplicationProperties.Singleton for this tool parameter name. The check box toolbox
            // entry makes the same call, so the default control and that entry are built alike.
            return ParameterGroupRow.Of(new CheckBoxViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor, _descriptorProvider));
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Adds six entries in this order: text, enumeration text, LED, image, switchable panel
            // and trend chart. The collection receives them in the order of these calls.
            componentViewModels.Add(NumericNode.BuildTextReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildLedViewModel(toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Adds eight entries: the text and enumeration text entries from the read-only list,
            // then the check box and toggle button, then the LED, image, switchable panel and
            // trend chart in the same order as the read-only list.
            componentViewModels.Add(NumericNode.BuildTextReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildCheckBoxViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildToggleButtonViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildLedViewModel(toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        }

        private ComponentListItemViewModel BuildCheckBoxViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(CheckBoxIdentifier,
                CheckBoxImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, ParameterGroupRow.Of(new CheckBoxViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor, _descriptorProvider))));
        }

        private ComponentListItemViewModel BuildToggleButtonViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            // The toggle button descriptor receives only the tool parameter name; the parameter
            // descriptor reaches the toolbox item through the factory's one-entry map.
            return new ComponentListItemViewModel(ToggleButtonIdentifier,
                ToggleButtonImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new ToggleButtonDescriptor(ToolParameterName)));
        }

        /// <summary>
        /// Both lists call this, so an LED is offered whether or not the boolean is writable.
        /// </summary>
        private ComponentListItemViewModel BuildLedViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            // The LED gets its settings from its own defaults.
            return new ComponentListItemViewModel(LedIdentifier,
                LedImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, ParameterGroupRow.Of(new LedViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor))));
        }
    }
}
