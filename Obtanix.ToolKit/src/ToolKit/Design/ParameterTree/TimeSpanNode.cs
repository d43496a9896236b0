using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents a time span node in the tree.
    /// </summary>
    public class TimeSpanNode : IDataTypeNode
    {
        /// <summary>
        /// Defines the identifier string for the TimeSpan field.
        /// </summary>
        public const string TimeSpanIdentifier = "Timespan";

        /// <summary>
        /// Used both for the tree node and for the single component list entry.
        /// </summary>
        public const string TimeSpanImageSource = "/ToolKit;component/Images/TimeSpan.png";

        /// <summary>
        /// Stores the parameter descriptor.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;
        /// <summary>
        /// Needed by TextRowDescriptor, which unlike the date row takes a descriptor provider.
        /// </summary>
        private readonly IDescriptorProvider _descriptorProvider;

        public TimeSpanNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
            _descriptorProvider = descriptorProvider;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageSource
        {
            get { return TimeSpanImageSource; }
        }

        /// <summary>
        /// Ignores IsReadOnly, since only a read-only row exists for time spans.
        /// </summary>
        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            // There are no read write options for TimeSpans, text row is always read only.
            return CreateDefaultReadOnlyControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            // Time spans are shown as plain read-only text that refreshes continuously.
            return ParameterGroupRow.Of(new NumericViewDescriptor(ToolParameterName, _paramDescriptor, _descriptorProvider)
            {
                UpdateContinuously = true,
                ReadOnly = true
            });
        }

        /// <summary>
        /// Returns null, so callers must not assume a read/write descriptor exists for every node
        /// type.
        /// </summary>
        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // There are no read write options for TimeSpans, text row is always read only.
            return null;
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(new ComponentListItemViewModel(TimeSpanIdentifier,
                TimeSpanImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, CreateDefaultReadOnlyControlDescriptor())));
        }

        /// <summary>
        /// Left empty on purpose: a writable time span offers no components, not even the read-only
        /// text entry.
        /// </summary>
        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
        }
    }
}
