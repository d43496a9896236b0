/*
 * Supplies the designer choices for a Boolean tool parameter: a default control for dragging and
 * the candidate components for the component list. The descriptor's IsReadOnly flag picks between
 * a continuously updating read-only text row and a check box. The candidate lists mix three
 * Boolean-specific builders in this class with shared static builders from NumericNode and
 * EnumNode. As a result, a Boolean can also be shown as text, an enumeration, a switchable image
 * or panel, or a trend chart.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class BooleanNode : IDataTypeNode
    {
        /// <summary>
        /// Identifier strings passed as the first argument of the three Boolean-specific
        /// ComponentListItemViewModel entries, each paired with one of the image constants below.
        /// </summary>
        public const string CheckBoxIdentifier = "Check Box";
        public const string ToggleButtonIdentifier = "Toggle Button";
        public const string LedIdentifier = "LED";

        public const string ToggleButtonImageSource = @"/ToolKit;component/Images/ToggleButton.png";
        /// <summary>
        /// Icon for the tree node itself, separate from the per-component images used in the list
        /// entries.
        /// </summary>
        public const string BooleanImageSource = @"/ToolKit;component/Images/Boolean.png";
        public const string CheckBoxImageSource = @"/ToolKit;component/Images/CheckBox.png";
        public const string LedImageSource = @"/ToolKit;component/Images/LED.png";

        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Used only by the read-only text row default, which needs it to build its
        /// TextRowDescriptor.
        /// </summary>
        private readonly IDescriptorProvider _descriptorProvider;

        public BooleanNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _descriptorProvider = descriptorProvider;
        }

        #region IDataTypeNode Implementation

        public ToolParameterName ToolParameterName { get; private set; }
        public string ImageSource
        {
            get { return BooleanImageSource; }
        }

        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // UpdateContinuously and ReadOnly are both set, so this default follows the live value
            // and accepts no edits; it is chosen when the descriptor reports IsReadOnly.
            return new TextRowDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider) { UpdateContinuously = true, ReadOnly = true };
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // The check box descriptor takes only the parameter name, unlike the text row, which
            // also needs the descriptor and provider.
            return new CheckBoxViewDescriptor(ToolParameterName);
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Adds six entries in this order: text, enumeration, LED, switchable image, switchable
            // panel, trend chart. The order of the Add calls is the order in the collection.
            componentViewModels.Add(NumericNode.BuildTextReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildLedViewModel(toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildSwitchableImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));

        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Builds the read-only list with check box and toggle button inserted after the
            // enumeration view, giving eight entries. The text and enumeration entries use the
            // same builders as in read-only mode.
            componentViewModels.Add(NumericNode.BuildTextReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildCheckBoxViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildToggleButtonViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildLedViewModel(toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildSwitchableImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(EnumNode.BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        }

        #endregion

        /// <summary>
        /// Each helper wraps a newly created view descriptor for this parameter in a toolbox item
        /// through the factory, so repeated calls get new descriptor instances.
        /// </summary>
        private ComponentListItemViewModel BuildCheckBoxViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(CheckBoxIdentifier, CheckBoxImageSource, toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new CheckBoxViewDescriptor(ToolParameterName)));
        }
        private ComponentListItemViewModel BuildToggleButtonViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(ToggleButtonIdentifier, ToggleButtonImageSource, toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new ToggleButtonDescriptor(ToolParameterName)));
        }
        private ComponentListItemViewModel BuildLedViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(LedIdentifier, LedImageSource, toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new LedViewDescriptor(ToolParameterName)));
        }
    }
}
