/*
 * Represents a data type entry in the parameter tree that produces default control descriptors and
 * component-list view models for its tool parameter.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public interface IDataTypeNode
    {
        ToolParameterName ToolParameterName { get; }

        string ImageResourceKey { get; }

        /// <summary>
        /// Returns nothing; created descriptors reach the caller only through the two callbacks, so
        /// the caller keeps ownership of the collections they fill.
        /// </summary>
        void CreateDefaultReadOnlyControlDescriptor(System.Action<IControlDescriptor> addToDescriptors,
                                            System.Action<IControlDescriptor> addToParameterGroup);

        void CreateDefaultReadWriteControlDescriptor(System.Action<IControlDescriptor> addToDescriptors,
                                             System.Action<IControlDescriptor> addToParameterGroup);

        void CreateDefaultControlDescriptor(System.Action<IControlDescriptor> addToDescriptors,
                                    System.Action<IControlDescriptor> addToParameterGroup);

        /// <summary>
        /// Appends to the caller's collection instead of returning a new one.
        /// </summary>
        void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels);

        void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels);
    }
}
