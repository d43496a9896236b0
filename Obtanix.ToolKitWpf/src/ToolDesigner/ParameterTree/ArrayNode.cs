using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Parameter tree node of an array parameter: one control, the one-dimensional array view, for
    /// read-only and writable arrays alike.
    /// </summary>
    public class ArrayNode : IDataTypeNode
    {
        public const string ArrayIdentifier = "Array";

        private readonly ParameterDescriptor _paramDescriptor;

        public ArrayNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ToolParameterName = toolParameterName;
            _paramDescriptor = paramDescriptor;
        }

        public ToolParameterName ToolParameterName { get; }

        public string ImageResourceKey => "Array1DTreeXAML";

        /// <summary>
        /// The number format of the values of an array (or a table) of the data type: the default
        /// format of the application for real numbers, automatic for the others.
        /// </summary>
        public static NumberFormat GetDefaultNumberFormat(IDataTypeDescriptor dataTypeDescriptor)
        {
            return NumericNode.GetDefaultNumberFormat(dataTypeDescriptor is IArrayDescriptor arrayDescriptor ? arrayDescriptor.DataTypeDescriptor : dataTypeDescriptor);
        }

        public void CreateDefaultReadOnlyControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            addToDescriptors(CreateArray());
        }

        public void CreateDefaultReadWriteControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            addToDescriptors(CreateArray());
        }

        public void CreateDefaultControlDescriptor(Action<IControlDescriptor> addToDescriptors, Action<IControlDescriptor> addToParameterGroup)
        {
            addToDescriptors(CreateArray());
        }

        public void AddReadOnlyComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            componentViewModels.Add(new ComponentListItemViewModel(ArrayIdentifier, ImageResourceKey, CreateArray()));
        }

        public void AddReadWriteComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels)
        {
            AddReadOnlyComponentsListItemViewModels(componentViewModels);
        }

        private Array1DDescriptor CreateArray()
        {
            return new Array1DDescriptor(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _paramDescriptor)
            {
                NumberFormat = GetDefaultNumberFormat(_paramDescriptor.DataTypeDescriptor)
            };
        }
    }
}
