/*
 * Describes an enumeration parameter in the designer's parameter tree: it chooses the default
 * control and fills the toolbox list with the components that can show or edit an enumeration.
 * Most options are an EnumerationViewDescriptor. They differ in whether ReadOnly and
 * UpdateContinuously are set and whether the descriptor is wrapped by ParameterGroupRow.Of; the
 * "No Grouping" entries pass the bare descriptor. The image and switchable panel entries use their
 * own descriptors. The static internal builders take the tool parameter name and parameter
 * descriptor as arguments, so BooleanNode can reuse them for its own lists.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents an enum node in the tree.
    /// </summary>
    public class EnumNode : IDataTypeNode
    {
        /// <summary>
        /// Defines the identifier string for the read-write Enum field.
        /// </summary>
        public const string EnumerationIdentifier = "Drop-Down List";

        /// <summary>
        /// Defines the identifier string for the read-write Enum field without grouping.
        /// </summary>
        public const string EnumerationNoGroupingIdentifier = "Drop-Down List (No Grouping)";

        /// <summary>
        /// Toolbox labels for the image and switchable panel entries built by the static builders
        /// below.
        /// </summary>
        public const string ImageIdentifier = "Image";

        public const string SwitchablePanelIdentifier = "Switchable Panel";

        /// <summary>
        /// Defines the image source for a enumeration node.
        /// </summary>
        public const string EnumerationImageSource = "/ToolKit;component/Images/Enumeration.png";

        /// <summary>
        /// Defines the image source for an image node.
        /// </summary>
        public const string ImageImageSource = "/ToolKit;component/Images/Image.png";

        /// <summary>
        /// Defines the image source for a switchable panels node.
        /// </summary>
        public const string SwitchablePanelImageSource = "/ToolKit;component/Images/Panels.png";

        /// <summary>
        /// Icon for the enum node itself in the tree. It is separate from EnumerationImageSource,
        /// which the drop-down list entries use.
        /// </summary>
        public const string EnumImageSource = "/ToolKit;component/Images/Enum.png";

        /// <summary>
        /// Stores the parameter descriptor.
        /// </summary>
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
            // IsReadOnly selects between the two defaults below. Both are grouped enumeration
            // views and differ only in their ReadOnly and UpdateContinuously flags.
            return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // Read-only default: the value is shown live through UpdateContinuously and cannot be
            // changed.
            return ParameterGroupRow.Of(new EnumerationViewDescriptor(ToolParameterName, _paramDescriptor)
                       {
                           UpdateContinuously = true,
                           ReadOnly = true
                       });
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Read-write default: both flags are set to false explicitly, giving an editable view
            // that does not update continuously.
            return ParameterGroupRow.Of(new EnumerationViewDescriptor(ToolParameterName, _paramDescriptor)
                       {
                           UpdateContinuously = false,
                           ReadOnly = false
                       });
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Adds five entries: grouped read-only text, ungrouped read-only text, image,
            // switchable panel and a trend chart from NumericNode.
            componentViewModels.Add(BuildEnumerationReadOnlyViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Adds seven entries: the two read-only text entries, then the grouped and ungrouped
            // drop-down lists, then the image, switchable panel and trend chart. The writable list
            // therefore holds every read-only entry plus the two editable ones.
            componentViewModels.Add(BuildEnumerationReadOnlyViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewReadOnlyViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewModel(toolboxItemFactory));
            componentViewModels.Add(BuildEnumerationViewViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildImageViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(BuildSwitchablePanelViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
            componentViewModels.Add(NumericNode.BuildTrendChartViewModel(ToolParameterName, _paramDescriptor, toolboxItemFactory));
        }

        private ComponentListItemViewModel BuildEnumerationViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            // The descriptor keeps its default ReadOnly and UpdateContinuously values. The
            // read-write default control, by contrast, sets both to false explicitly.
            return new ComponentListItemViewModel(EnumerationIdentifier,
                EnumerationImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, ParameterGroupRow.Of(new EnumerationViewDescriptor(ToolParameterName, _paramDescriptor))));
        }

        private ComponentListItemViewModel BuildEnumerationReadOnlyViewModel(ToolboxItemFactory toolboxItemFactory)
        {
            // Uses the same grouped, read-only, continuously updating setup as
            // CreateDefaultReadOnlyControlDescriptor, but builds it anew for each toolbox entry.
            var onlyLabelEnumerationDescriptor = ParameterGroupRow.Of(new EnumerationViewDescriptor(ToolParameterName, _paramDescriptor)
                                                     {
                                                         UpdateContinuously = true,
                                                         ReadOnly = true
                                                     });
            // The "Text - Read Only" label tells this grouped view apart from the "(No Grouping)"
            // read-only entry that is built next.
            return new ComponentListItemViewModel("Text - Read Only",
                                                 // Have to use the numeric image because the Toolbox has an image for the identifier string
                                                 "/ToolKit;component/Images/Number.png",
                                                  toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, onlyLabelEnumerationDescriptor));
        }

        /// <summary>
        /// Builds a view model for an Enumeration View object.
        /// EnumerationViews are visually different than Enumerations. The EnumerationView allows for groups and radio buttons.
        /// </summary>
        internal static ComponentListItemViewModel BuildEnumerationViewReadOnlyViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // This descriptor is not wrapped by ParameterGroupRow.Of, which sets it apart from the
            // grouped read-only text entry; the two flags match that entry.
            var enumerationViewDescriptor = new EnumerationViewDescriptor(toolParameterName, parameterDescriptor)
            {
                ReadOnly = true,
                UpdateContinuously = true
            };

            return new ComponentListItemViewModel("Text - Read Only (No Grouping)",
                                                 // Have to use the numeric image because the Toolbox has an image for the identifier string
                                                 "/ToolKit;component/Images/Number.png",
                                                  toolboxItemFactory.Build(toolParameterName, parameterDescriptor, enumerationViewDescriptor));
        }

        /// <summary>
        /// Builds a view model for an Enumeration View object.
        /// EnumerationViews are visually different than Enumerations. The EnumerationView allows for groups and radio buttons.
        /// </summary>
        internal static ComponentListItemViewModel BuildEnumerationViewViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            // Editable, not continuously updated and left unwrapped, so this is the ungrouped
            // counterpart of BuildEnumerationViewModel.
            var enumerationViewDescriptor = new EnumerationViewDescriptor(toolParameterName, parameterDescriptor)
                                                {
                                                    ReadOnly = false,
                                                    UpdateContinuously = false
                                                };

            return new ComponentListItemViewModel(EnumerationNoGroupingIdentifier,
                EnumerationImageSource,
                toolboxItemFactory.Build(toolParameterName, parameterDescriptor, enumerationViewDescriptor));
        }

        /// <summary>
        /// Shared with BooleanNode; builds an image entry from a SwitchableImageDescriptor for the
        /// given parameter, with no ParameterGroupRow wrapper.
        /// </summary>
        internal static ComponentListItemViewModel BuildImageViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(ImageIdentifier,
                                                  ImageImageSource,
                                                  toolboxItemFactory.Build(toolParameterName, parameterDescriptor, new SwitchableImageDescriptor(toolParameterName, parameterDescriptor)));
        }

        /// <summary>
        /// Shared with BooleanNode; builds a switchable panel entry from a
        /// SwitchablePanelViewDescriptor, with no ParameterGroupRow wrapper.
        /// </summary>
        internal static ComponentListItemViewModel BuildSwitchablePanelViewModel(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, ToolboxItemFactory toolboxItemFactory)
        {
            return new ComponentListItemViewModel(SwitchablePanelIdentifier,
                                                  SwitchablePanelImageSource,
                                                  toolboxItemFactory.Build(toolParameterName, parameterDescriptor, new SwitchablePanelViewDescriptor(toolParameterName, parameterDescriptor)));
        }
    }
}
