/*
 * Describes an array parameter for the designer's parameter tree and offers one control for it: a
 * one-dimensional array view (Array1DDescriptor) built from the stored tool parameter name and
 * parameter descriptor. The read-only and read-write paths both end in that same control, so the
 * parameter's IsReadOnly flag does not change what is produced.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using ParameterDescriptor = Obtanix.Sid.Descriptors.ParameterDescriptor;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Represents a Array node in the tree.
    /// </summary>
    public class ArrayNode : IDataTypeNode
    {
        /// <summary>
        /// Defines the identifier string for this component.
        /// </summary>
        public const string ArrayIdentifier = "Array";

        /// <summary>
        /// Defines the image source for this component.
        /// </summary>
        public const string ArrayImageSource = "/ToolKit;component/Images/Array1D.png";

        /// <summary>
        /// Stores the parameter descriptor.
        /// </summary>
        private readonly ParameterDescriptor _paramDescriptor;

        public ArrayNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        public ToolParameterName ToolParameterName { get; private set; }

        public string ImageSource
        {
            get { return ArrayImageSource; }
        }

        public IControlDescriptor CreateDefaultControlDescriptor()
        {
            // Branching on IsReadOnly keeps the same shape as the other data-type nodes, but here
            // both branches yield an Array1DDescriptor.
            return _paramDescriptor.IsReadOnly ? CreateDefaultReadOnlyControlDescriptor() : CreateDefaultReadWriteControlDescriptor();
        }

        public IControlDescriptor CreateDefaultReadOnlyControlDescriptor()
        {
            return new Array1DDescriptor(ToolParameterName, _paramDescriptor);
        }

        public IControlDescriptor CreateDefaultReadWriteControlDescriptor()
        {
            // Read-write delegates to the read-only builder, so an editable array gets the same
            // Array1DDescriptor.
            return CreateDefaultReadOnlyControlDescriptor();
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Each call adds one entry and builds a new Array1DDescriptor rather than calling
            // CreateDefaultReadOnlyControlDescriptor. The factory pairs the tool parameter name
            // with the parameter descriptor in a one-entry map for the toolbox item.
            componentViewModels.Add(new ComponentListItemViewModel(ArrayIdentifier,
                ArrayImageSource,
                toolboxItemFactory.Build(ToolParameterName, _paramDescriptor, new Array1DDescriptor(ToolParameterName, _paramDescriptor))));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // Editable arrays offer the same single "Array" entry as read-only ones.
            AddReadOnlyComponentsListItemViewModels(componentViewModels, toolboxItemFactory);
        }
    }
}
