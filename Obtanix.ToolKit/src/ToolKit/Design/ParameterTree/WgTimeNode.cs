/*
 * Describes a date-and-time parameter in the designer's parameter tree, choosing a default
 * DateTimeViewDescriptor and offering toolbox entries for it. The read-only and read-write
 * controls both carry the default parameter identifier from ApplicationProperties.Singleton and
 * are both wrapped by ParameterGroupRow.Of; they differ only in the ReadOnly and
 * UpdateContinuously flags. The read-write toolbox list is the read-only entry followed by an
 * editable one. Both lists build their items through the default-control methods, so a change to
 * those methods also changes the toolbox entries.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents a date and time node in the tree.
    /// </summary>
    public class WgTimeNode : IDataTypeNode
    {
        /// <summary>
        /// Defines the identifier string for the read only DateTime field.
        /// </summary>
        public const string DateTimeReadOnlyIdentifier = "DateTime - Read Only";

        /// <summary>
        /// Defines the identifier string for the read/write DateTime field.
        /// </summary>
        public const string DateTimeReadWriteIdentifier = "DateTime";

        /// <summary>
        /// Icon for the node in the tree; the toolbox entries use the read-only and read/write
        /// images below instead.
        /// </summary>
        public const string DateTimeImageSource = "/ToolKit;component/Images/DateTime.png";

        /// <summary>
        /// Defines the image source for a read only date and time component.
        /// </summary>
        public const string DateTimeReadOnlyImageSource = "/ToolKit;component/Images/ReadOnlyDateTime.png";

        /// <summary>
        /// Defines the image source for a read/write date and time component.
        /// </summary>
        public const string DateTimeReadWriteImageSource = "/ToolKit;component/Images/ReadWriteDateTime.png";

        /// <summary>
        /// Stores the parameter descriptor.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;

        public WgTimeNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageSource
        {
            get { return DateTimeImageSource; }
        }

        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            // IsReadOnly on the parameter descriptor picks which of the two DateTimeViewDescriptor
            // variants becomes the default.
            return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // Shown live and not editable: UpdateContinuously is true and ReadOnly is true.
            return ParameterGroupRow.Of(new DateTimeViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor)
                       {
                           UpdateContinuously = true,
                           ReadOnly = true
                       });
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Editable, with UpdateContinuously and ReadOnly both explicitly false.
            return ParameterGroupRow.Of(new DateTimeViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor)
                       {
                           UpdateContinuously = false,
                           ReadOnly = false
                       });
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Adds one entry, built from the same descriptor that
            // CreateDefaultReadOnlyControlDescriptor returns for this node.
            componentViewModels.Add(new ComponentListItemViewModel(DateTimeReadOnlyIdentifier,
                DateTimeReadOnlyImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, CreateDefaultReadOnlyControlDescriptor())));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The read-only entry is added first, so in the writable list it comes before the
            // editable "DateTime" entry, and the writable list ends up with two entries.
            AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
            componentViewModels.Add(new ComponentListItemViewModel(DateTimeReadWriteIdentifier,
                DateTimeReadWriteImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, CreateDefaultReadWriteControlDescriptor())));
        }
    }
}
