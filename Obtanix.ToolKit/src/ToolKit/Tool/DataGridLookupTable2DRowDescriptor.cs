/*
 * Builds the editor layout for a data-grid row whose parameter is a two-dimensional lookup table,
 * and exposes one number format for the whole layout. The constructor takes index and output
 * labels from the last sub-name of the table's first index array and of its output array, then
 * creates a table descriptor. Unless the table uses range indexing, the table is placed beside a
 * chart descriptor in a one-row grid, with a splitter between them. The resulting grid becomes
 * ControlDescriptor. NumberFormat later walks that grid's children to read the format or to spread
 * a new one.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;


namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Configurable DataGridRow entry describing a LookupTable2D
    /// </summary>
    public class DataGridLookupTable2DRowDescriptor : DataGridRowDescriptor, IFormatable
    {
        #region - Constructors -

        /// <summary>
        /// Instantiate a new DataGridLookupTable2DRowDescriptor using the supplied parameters.
        /// </summary>
        /// <param name="toolParameterName">Tool Parameter Name for this DataGridRow</param>
        /// <param name="paramDescriptor">Parameter Descriptor for this DataGridRow</param>
        /// <param name="descrPrvdr">Descriptor Provider</param>
        /// <param name="label">Offline DataGrid Row Label</param>
        /// <param name="editValueDelegate">Method called when this Row in DataGridControl is double clicked</param>
        /// <param name="endEditValueDelegate">Method called when editting is completed on this row in a DataGridControl</param>
        public DataGridLookupTable2DRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, string label, Action<IControlDescriptor> editValueDelegate, Action endEditValueDelegate) :
                base(toolParameterName, label, paramDescriptor, descrPrvdr, endEditValueDelegate)
        {
            // Only stored here; nothing in this class invokes it.
            this.EditValueDelegate = editValueDelegate;               

            // paramDescriptor must be a LookupTableDescriptor with at least one index array. For
            // any other type the as-cast yields null, and the next line then dereferences it.
            LookupTableDescriptor lookupTableDescriptor = paramDescriptor as LookupTableDescriptor;
            LocalizedString indexLabel = new LocalizedString(lookupTableDescriptor.IndexArrayDescriptors[0].Name.LastSubName);
            LocalizedString outputLabel = new LocalizedString(lookupTableDescriptor.OutputArrayDescriptor.Name.LastSubName);
            LookupTable2DDescriptor lookupTable2DDescr = new LookupTable2DDescriptor(indexLabel, outputLabel, toolParameterName, lookupTableDescriptor);
            lookupTable2DDescr.Size = new SerializableSize(double.NaN, double.NaN);
            lookupTable2DDescr.Location = new SerializablePoint(double.NaN, double.NaN);
            // Both the index and output help sections use the Sid description; the chart is given
            // the same settings further down.
            lookupTable2DDescr.IndexHelpInformation.UseSidDescription = true;
            lookupTable2DDescr.OutputHelpInformation.UseSidDescription = true;

            // A range-indexed table gets a 1×1 grid holding only the table, with no chart, no
            // splitter and no name synchronization, and the constructor returns early.
            if(lookupTableDescriptor.IsRangeIndexing)
            {
                GridLayoutDescriptor lookupGridLayout = new GridLayoutDescriptor(1,1);
                lookupGridLayout.AddChild(lookupTable2DDescr);
                this.ControlDescriptor = lookupGridLayout;
                return;
            }

            LookupTable2DChartDescriptor lookupTable2DChartDescr = new LookupTable2DChartDescriptor(new LocalizedString(indexLabel), new LocalizedString(outputLabel), toolParameterName, lookupTableDescriptor);
            lookupTable2DChartDescr.IndexHelpInformation.UseSidDescription = true;
            lookupTable2DChartDescr.OutputHelpInformation.UseSidDescription = true;

            // One row with three columns: the table goes in column 0, a splitter 3 units wide in
            // column 1, and the chart in column 2.
            GridLayoutDescriptor layoutDescriptor = new GridLayoutDescriptor(1, 3);

            // The single row and the chart column get proportional weight 1.0. Columns 0 and 1
            // keep the layout's default widths.
            layoutDescriptor.Rows[0].Height = new GridCellSize(1.0, GridCellSize.GridLengthUnit.Proportional);            
            layoutDescriptor.Columns[2].Width = new GridCellSize(1.0, GridCellSize.GridLengthUnit.Proportional);

            layoutDescriptor.AddChild(lookupTable2DDescr, 0, 0);
            layoutDescriptor.AddChild(new GridSplitterDescriptor(new SerializableSize(3, double.NaN)), 0, 1);
            layoutDescriptor.AddChild(lookupTable2DChartDescr, 0, 2);
            // Registers the table and the chart together for parameter-name synchronization; both
            // were built with the same toolParameterName.
            layoutDescriptor.AddParameterNameSynchronization(new List<IParameterNameSynchronizer>()
            {
                lookupTable2DDescr,
                lookupTable2DChartDescr
            });

            this.ControlDescriptor = layoutDescriptor;               
        }

        #endregion

        #region - Properties -

        /// <summary>
        /// Reports only the index format of the first LookupTable2DDescriptor among the layout's
        /// children. Returns default(NumberFormat) when no such child is found.
        /// </summary>
        public NumberFormat NumberFormat
        {
            get
            {
                foreach (var child in this.ControlDescriptor.Children)
                {                    
                    if (child is LookupTable2DDescriptor)
                    {
                        return (child as LookupTable2DDescriptor).IndexNumberFormat;
                    }                    
                }
                return default(NumberFormat);
            }
            // Writes the value into both the index and the output formats of the table and, when
            // present, of the chart. Other children such as the splitter are skipped. A
            // range-indexed row holds only the table, so only the table changes.
            set
            {
                foreach (var child in this.ControlDescriptor.Children)
                {                    
                    if (child is LookupTable2DDescriptor)
                    {
                        (child as LookupTable2DDescriptor).IndexNumberFormat = value;
                        (child as LookupTable2DDescriptor).OutputNumberFormat = value;
                    }
                    else if(child is LookupTable2DChartDescriptor)
                    {
                        (child as LookupTable2DChartDescriptor).IndexNumberFormat = value;
                        (child as LookupTable2DChartDescriptor).OutputNumberFormat = value;
                    }
                }

                // Raised once after the loop, even when no child matched.
                this.SignalPropertyChanged("NumberFormat");
            }
        }

        public Action<IControlDescriptor> EditValueDelegate { get; private set; }

        public IControlDescriptor ControlDescriptor { get; private set; }

        #endregion

        #region - Abstract Implementations -

        public override string ImageResourceKey
        {
            get { return "Table2DTreeXAML"; }
        }

        /// <summary>
        /// Passes this row's resource key to the base overload.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return GetSearchableProperties(this.ImageResourceKey, parents);
        }

        #endregion
    }
}
