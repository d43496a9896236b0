using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Builds the data grid row that fits a parameter: a button row for a function, a table row
    /// for a lookup table, a nested grid for a structure, and for a plain parameter the row of
    /// its data type. A parameter no row fits gives null.
    /// </summary>
    public static class DataGridRowDescriptorFactory
    {
        /// <param name="getNumberFormat">Chooses the number format of a numeric row, or of the
        /// elements of an array row, from the data type.</param>
        /// <param name="columnsConfiguration">The columns of the nested grid of a structure row.</param>
        /// <param name="editValueDelegate">Opens the editor of a composite row (table, logic
        /// manager, structure).</param>
        public static DataGridRowDescriptor BuildDataGridRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor,
            IDescriptorProvider descriptorProvider, string label, Func<IDataTypeDescriptor, NumberFormat> getNumberFormat,
            DataGridColumnsConfiguration columnsConfiguration, Action<IControlDescriptor> editValueDelegate = null, Action endEditValueDelegate = null)
        {
            switch (parameterDescriptor)
            {
                case FunctionDescriptor functionDescriptor:
                    return new DataGridFunctionButtonRowDescriptor(toolParameterName, functionDescriptor, descriptorProvider, label, endEditValueDelegate);
                case MomentaryFunctionDescriptor momentaryFunctionDescriptor:
                    return new DataGridMomentaryButtonRowDescriptor(toolParameterName, momentaryFunctionDescriptor, descriptorProvider, label, endEditValueDelegate);
                case LookupTableDescriptor lookupTableDescriptor:
                    return lookupTableDescriptor.IndexCount == 1
                        ? (DataGridRowDescriptor)new DataGridLookupTable2DRowDescriptor(toolParameterName, lookupTableDescriptor, descriptorProvider, label, editValueDelegate, endEditValueDelegate)
                        : new DataGridLookupTable3DRowDescriptor(toolParameterName, lookupTableDescriptor, descriptorProvider, label, editValueDelegate, endEditValueDelegate);
                case LogicManagerDescriptor logicManagerDescriptor:
                    return new DataGridLogicManagerRowDescriptor(toolParameterName, logicManagerDescriptor, descriptorProvider, label, editValueDelegate, endEditValueDelegate);
                case StructureParameterDescriptor structureParameterDescriptor:
                    return new DataGridStructureRowDescriptor(toolParameterName, structureParameterDescriptor, descriptorProvider, label, editValueDelegate, endEditValueDelegate,
                        getNumberFormat, columnsConfiguration);
                case ParameterDescriptor descriptor:
                    return BuildParameterRow(toolParameterName, descriptor, descriptorProvider, label, getNumberFormat, endEditValueDelegate);
                default:
                    return null;
            }
        }

        private static DataGridRowDescriptor BuildParameterRow(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor,
            IDescriptorProvider descriptorProvider, string label, Func<IDataTypeDescriptor, NumberFormat> getNumberFormat, Action endEditValueDelegate)
        {
            var dataType = parameterDescriptor.DataTypeDescriptor;
            // An enumerated integer is numeric too, so the enumeration test comes first.
            if (dataType is EnumeratedIntegerDescriptor || dataType is BooleanDescriptor)
            {
                return new DataGridEnumerationRowDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, label, endEditValueDelegate);
            }
            if (dataType is WgTimeDescriptor timeDescriptor)
            {
                return timeDescriptor.Type == WgTimeDescriptor.WgTimeType.TimeOfDay
                    ? (DataGridRowDescriptor)new DataGridDateTimeRowDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, label, endEditValueDelegate)
                    : new DataGridTimespanRowDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, label, endEditValueDelegate);
            }
            if (dataType is INumericDescriptor)
            {
                return new DataGridNumericRowDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, label, GetNumberFormat(getNumberFormat, dataType), endEditValueDelegate);
            }
            if (dataType is StringDescriptor)
            {
                return new DataGridStringRowDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, label, endEditValueDelegate);
            }
            if (dataType is IArrayDescriptor arrayDescriptor)
            {
                return new DataGridArrayRowDescriptor(toolParameterName, parameterDescriptor, descriptorProvider, label, GetNumberFormat(getNumberFormat, arrayDescriptor.DataTypeDescriptor), endEditValueDelegate);
            }
            return null;
        }

        private static NumberFormat GetNumberFormat(Func<IDataTypeDescriptor, NumberFormat> getNumberFormat, IDataTypeDescriptor dataType)
        {
            return getNumberFormat != null ? getNumberFormat(dataType) : default(NumberFormat);
        }
    }
}
