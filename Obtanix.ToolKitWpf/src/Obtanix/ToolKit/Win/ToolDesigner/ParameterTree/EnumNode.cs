/*
 * Describes how an enumerated-integer parameter can be shown in the tool designer: the default
 * control it gets and the components a user can pick for it. The default is chosen by the
 * descriptor's IsReadOnly flag. The two Add methods fill a caller's collection with list entries,
 * each carrying a toolbox item built by the given ToolboxItemFactory. The static builders are
 * internal and take the name and descriptor as arguments, so other node classes can reuse them.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class EnumNode : IDataTypeNode
    {
        /// <summary>
        /// Display labels for entries in the component list; both editable drop-down entries share
        /// EnumerationImageSource as their icon.
        /// </summary>
        public const string EnumerationIdentifier = "Drop-Down List";
        public const string EnumerationNoGroupingIdentifier = "Drop-Down List (No Grouping)";

        public const string EnumerationImageSource = "/ToolKit;component/Images/Enumeration.png";

        public const string SwitchableImageIdentifier = "Switchable Image";
        public const string SwitchablePanelIdentifier = "Switchable Panel";

        public const string SwitchableImageImageSource = "/ToolKit;component/Images/Image.png";
        public const string SwitchablePanelImageSource = "/ToolKit;component/Images/Panels.png";

        /// <summary>
        /// Icon for the node itself in the tree, separate from the icons of the components it
        /// offers.
        /// </summary>
        public const string EnumImageSource = "/ToolKit;component/Images/Enum.png";

        private readonly ParameterDescriptor _paramDescriptor;

        public EnumNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageSource
        {
            get { return EnumImageSource; }
        }

        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            if (_paramDescriptor.IsReadOnly)
            {
                return CreateDefaultReadOnlyControlDescriptor();
            }
            return CreateDefaultReadWriteControlDescriptor();
        }

        /// <summary>
        /// Uses the same settings as BuildEnumerationReadOnlyViewModel, so a default read-only
        /// control and a dragged "Text - Read Only" entry are configured alike.
        /// </summary>
        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            return new EnumerationRowDescriptor(ToolParameterName, _paramDescriptor)
            {
                UpdateContinuously = true,
                VisibleControlType = EnumerationRow.ControlType.TextBox
            };
        }

        /// <summary>
        /// The editable default is the opposite of the read-only one on both properties: a combo
        /// box with UpdateContinuously off.
        /// </summary>
        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            return new EnumerationRowDescriptor(ToolParameterName, _paramDescriptor)
            {
                UpdateContinuously = false,
                VisibleControlType = EnumerationRow.ControlType.ComboBox
            };
        }

        /// <summary>
        /// Five entries, in this order: the two read-only text views, switchable image, switchable
        /// panel and trend chart. The two editable drop-downs appear only in the read-write list.
        /// </summary>
        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(BuildEnumerationReadOnlyViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildSwitchableImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor,toolboxItemFactory));
            // The trend chart entry comes from NumericNode's shared builder, so enumerations offer
            // the same chart entry as numeric parameters.
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor,
                toolboxItemFactory));
        }

        /// <summary>
        /// Seven entries: the five entries of the read-only list, with the two editable drop-downs
        /// inserted right after the text views.
        /// </summary>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(BuildEnumerationReadOnlyViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildSwitchableImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor,
                toolboxItemFactory));
        }

        /// <summary>
        /// Uses a new EnumerationRowDescriptor with its own default property values, unlike the
        /// read-only entry, which sets UpdateContinuously and VisibleControlType.
        /// </summary>
        private ComponentListItemViewModel BuildEnumerationViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(
                EnumerationIdentifier,
                EnumerationImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new EnumerationRowDescriptor(ToolParameterName, _paramDescriptor)));
        }

        /// <summary>
        /// The row descriptor is configured before it is handed to the factory, so the toolbox item
        /// carries a text box with continuous updates.
        /// </summary>
        private ComponentListItemViewModel BuildEnumerationReadOnlyViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            EnumerationRowDescriptor controlDescriptor = new EnumerationRowDescriptor(ToolParameterName, _paramDescriptor);
            controlDescriptor.UpdateContinuously = true;
            controlDescriptor.VisibleControlType = EnumerationRow.ControlType.TextBox;

            return new ComponentListItemViewModel(
                "Text - Read Only", 
                "/ToolKit;component/Images/Number.png",
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, controlDescriptor));
        }

        /// <summary>
        /// Uses EnumerationViewDescriptor instead of the row descriptor and sets both ReadOnly and
        /// UpdateContinuously to true.
        /// </summary>
        internal static ComponentListItemViewModel BuildEnumerationViewReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            EnumerationViewDescriptor controlDescriptor = new EnumerationViewDescriptor(toolParameterName, parameterDescriptor);
            controlDescriptor.ReadOnly = true;
            controlDescriptor.UpdateContinuously = true;

            return new ComponentListItemViewModel(
                "Text - Read Only (No Grouping)",
                "/ToolKit;component/Images/Number.png",
                toolboxItemFactory.Build(toolParameterName, parameterDescriptor, controlDescriptor));
        }

        /// <summary>
        /// Editable counterpart of the no-grouping view. Both flags are cleared, which matches the
        /// UpdateContinuously setting of the combo-box default.
        /// </summary>
        internal static ComponentListItemViewModel BuildEnumerationViewViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            EnumerationViewDescriptor controlDescriptor = new EnumerationViewDescriptor(toolParameterName, parameterDescriptor);
            controlDescriptor.ReadOnly = false;
            controlDescriptor.UpdateContinuously = false;

            return new ComponentListItemViewModel(
                EnumerationNoGroupingIdentifier,
                EnumerationImageSource,
                toolboxItemFactory.Build(toolParameterName, parameterDescriptor, controlDescriptor));
        }

        /// <summary>
        /// Each call builds a new SwitchableImageDescriptor for the given parameter, so every list
        /// entry gets its own descriptor.
        /// </summary>
        internal static ComponentListItemViewModel BuildSwitchableImageViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(
                SwitchableImageIdentifier, 
                SwitchableImageImageSource,
                toolboxItemFactory.Build(toolParameterName, parameterDescriptor, new SwitchableImageDescriptor(toolParameterName, parameterDescriptor)));
        }

        /// <summary>
        /// Follows the same pattern as the switchable image entry, with the
        /// SwitchablePanelViewDescriptor type nested in SwitchablePanel.
        /// </summary>
        internal static ComponentListItemViewModel BuildSwitchablePanelViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(
                SwitchablePanelIdentifier,
                SwitchablePanelImageSource,
                toolboxItemFactory.Build(toolParameterName, parameterDescriptor, new SwitchablePanel.SwitchablePanelViewDescriptor(toolParameterName, parameterDescriptor)));
        }
    }
}
