using Obtanix.DataAccess;

using System.Collections.Generic;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// Provides a common interface for any node in the <see cref="ComponentToolboxView"/>
    /// that contains a <see cref="DataType"/>.
    /// </summary>
    public interface IDataTypeNode
    {
        #region Properties
        /// <summary>
        /// Gets the name of the parameter this node represents.
        /// </summary>
        ToolParameterName ToolParameterName { get; }

        /// <summary>
        /// Image source used to show this node in the toolbox.
        /// </summary>
        string ImageSource { get; }
        #endregion  

        #region Methods
        /// <summary>
        /// Read-only and read/write variants; CreateDefaultControlDescriptor picks a descriptor
        /// type from the node's data type.
        /// </summary>
        ToolKit.Tool.IControlDescriptor CreateDefaultReadOnlyControlDescriptor();
        ToolKit.Tool.IControlDescriptor CreateDefaultReadWriteControlDescriptor();
        /// <summary>
        /// Creates the type of control descriptor based on the data type
        /// </summary>
        ToolKit.Tool.IControlDescriptor CreateDefaultControlDescriptor();

        /// <summary>
        /// If this node represents a <see cref="DataType"/> of either boolean, discrete, or list type,
        /// it will add the read only custom views.
        /// </summary>
        void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels,
            ToolboxItemFactory toolboxItemFactory);

        /// <summary>
        /// If this node represents a <see cref="DataType"/> of either boolean, discrete, or list type,
        /// it will add the read/write custom views.
        /// </summary>
        void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels,
            ToolboxItemFactory toolboxItemFactory);
        #endregion
    }
}
