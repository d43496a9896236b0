/*
 * Represents a structure parameter as a data-grid row whose editor is itself a data grid, with one
 * child row per structure field. The constructor builds that inner grid on a deep copy of the
 * columns configuration. For each field it asks DataGridRowDescriptorFactory for a row, passing
 * down the same descriptor provider, number-format lookup, columns configuration and edit
 * delegates. Dispose tears down the inner rows first, then the inner grid, then the base row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public class DataGridStructureRowDescriptor : DataGridRowDescriptor
    {
        #region - Constructors -

        /// <summary>
        /// Instantiate a new DataGridStructureRowDescriptor using the supplied parameters.
        /// </summary>
        /// <param name="toolParameterName">Tool Parameter Name for this DataGridRow</param>
        /// <param name="structureDescriptor">Paramter Descriptor for this DataGridRow</param>
        /// <param name="descrPrvdr">Descriptor Provider</param>
        /// <param name="label">Offline DataGrid Row Label</param>
        /// <param name="editValueDelegate">Method called when this Row in DataGridControl is double clicked</param>
        /// <param name="endEditValueDelegate">Method called when editting is completed on this row in a DataGridControl</param>
        public DataGridStructureRowDescriptor(ToolParameterName toolParameterName, StructureParameterDescriptor structureDescriptor, IDescriptorProvider descrPrvdr,
                                        string label, Action<IControlDescriptor> editValueDelegate, Action endEditValueDelegate, Func<IDataTypeDescriptor, NumberFormat> getNumberFormat, DataGridColumnsConfiguration columnsConfiguration) :
            base(toolParameterName, label, structureDescriptor, descrPrvdr, endEditValueDelegate)
        {
            // Stored here and also handed unchanged to every field row built below.
            this.EditValueDelegate = editValueDelegate;

            // The inner grid gets its own deep copy of columnsConfiguration, while the field rows
            // below receive the original instance.
            DataGridDescriptor structureGridDescriptor = new DataGridDescriptor(columnsConfiguration.DeepCopy());
            structureGridDescriptor.Size = new SerializableSize(double.NaN, double.NaN);
            structureGridDescriptor.Location = new SerializablePoint(double.NaN, double.NaN);

            // The foreach casts each field descriptor to ParameterDescriptor, so an element of
            // another type throws InvalidCastException. An empty field list leaves the inner grid
            // with no rows.
            foreach (ParameterDescriptor subDescriptor in structureDescriptor.FieldParameterDescriptors)
            {
                // Each field row is named by a ToolParameterName built from a null DeviceName and
                // the field's own name, and is labelled with the field's DisplayName.
                structureGridDescriptor.AddChild(
                    DataGridRowDescriptorFactory.BuildDataGridRowDescriptor(new ToolParameterName((DeviceName)null, subDescriptor.Name), 
                                                                        subDescriptor, 
                                                                        descrPrvdr, 
                                                                        subDescriptor.Name.DisplayName, 
                                                                        getNumberFormat,
                                                                        columnsConfiguration,
                                                                        editValueDelegate,
                                                                        endEditValueDelegate));
            }

            this.ControlDescriptor = structureGridDescriptor;
        }

        #endregion

        #region - Overrides -

        /// <summary>
        /// Disposal runs inside out: every inner row first, then the inner grid, then the base row.
        /// </summary>
        public override void Dispose()
        {
            // ToList takes a snapshot, so the loop does not enumerate Rows itself while rows are
            // being disposed.
            foreach (var child in this.ControlDescriptor.Rows.ToList())
            {
                child.Dispose();
            }
            this.ControlDescriptor?.Dispose();
            base.Dispose();
        }

        #endregion

        #region - Properties -

        public Action<IControlDescriptor> EditValueDelegate { get; private set; }

        /// <summary>
        /// Typed as DataGridDescriptor rather than IControlDescriptor, which gives Dispose access
        /// to its Rows.
        /// </summary>
        public DataGridDescriptor ControlDescriptor { get; private set; }

        #endregion

        #region - Abstract Implementations -

        public override string ImageResourceKey
        {
            get { return "StructureTreeXAML"; }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return GetSearchableProperties(this.ImageResourceKey, parents);
        }

        #endregion
    }
}
