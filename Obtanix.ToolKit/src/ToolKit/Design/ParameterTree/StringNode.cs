using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents a string node in the tree.
    /// </summary>
    public class StringNode : IDataTypeNode
    {
        /// <summary>
        /// Defines the identifier string for the read write string field.
        /// </summary>
        public const string StringIdentifier = "String";

        /// <summary>
        /// Defines the identifier string for the read only string field.
        /// </summary>
        public const string StringReadOnlyIdentifier = "String - Read Only";

        /// <summary>
        /// Defines the image source for a string node.
        /// </summary>
        public const string StringImageSource = "/ToolKit;component/Images/String.png";

        /// <summary>
        /// Defines the image source for a read write string node.
        /// </summary>
        public const string StringReadWriteImageSource = "/ToolKit;component/Images/ReadWriteString.png";

        /// <summary>
        /// Defines the image source for a read only string node.
        /// </summary>
        public const string StringReadOnlyImageSource = "/ToolKit;component/Images/ReadOnlyString.png";

        /// <summary>
        /// Stores the parameter descriptor.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;

        public StringNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageSource
        {
            // Tree image; the list entries use the separate read-only and read/write images.
            get { return StringImageSource; }
        }

        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            // The default follows the parameter's own access, giving a read-only row for read-only
            // parameters.
            return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // A read-only row refreshes continuously so the shown text follows the device value.
            return ParameterGroupRow.Of(new StringViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor)
                       {
                           UpdateContinuously = true,
                           ReadOnly = true
                       });
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Left with the StringRowDescriptor defaults, unlike the read-only row, which sets
            // both flags explicitly.
            return ParameterGroupRow.Of(new StringViewDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor));
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The only component a read-only string offers.
            componentViewModels.Add(new ComponentListItemViewModel(StringReadOnlyIdentifier,
                StringReadOnlyImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, CreateDefaultReadOnlyControlDescriptor())));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The editable field is listed first, unlike WgTimeNode, where the read-only entry
            // comes first.
            componentViewModels.Add(new ComponentListItemViewModel(StringIdentifier,
                StringReadWriteImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, CreateDefaultReadWriteControlDescriptor())));

            // Writable strings also offer the read-only field, added after the editable one.
            AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }
    }
}
