/*
 * Builds the editor layout for a data-grid row whose parameter is a three-dimensional lookup
 * table, and exposes one number format across that layout. The constructor takes vertical,
 * horizontal and output labels from the last sub-names of the table's first two index arrays and
 * its output array. It then creates a table descriptor and, unless range indexing is used, a
 * matching chart. Table and chart are arranged side by side or stacked, depending on the table's
 * row and column counts, through CreateHorizontalLayout or CreateVerticalLayout. The chosen grid
 * becomes ControlDescriptor, whose children NumberFormat walks to read or spread the format.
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
    /// Configurable DataGridRow entry describing a LookupTable3D
    /// </summary>
    public class DataGridLookupTable3DRowDescriptor : DataGridRowDescriptor, IFormatable
    {
        #region - Constructors -

        /// <summary>
        /// Instantiate a new DataGridLookupTable3DRowDescriptor using the supplied parameters.
        /// </summary>
        /// <param name="toolParameterName">Tool Parameter Name for this DataGridRow</param>
        /// <param name="paramDescriptor">Parameter Descriptor for this DataGridRow</param>
        /// <param name="descrPrvdr">Descriptor Provider</param>
        /// <param name="label">Offline DataGrid Row Label</param>
        /// <param name="editValueDelegate">Method called when this Row in DataGridControl is double clicked</param>
        /// <param name="endEditValueDelegate">Method called when editting is completed on this row in a DataGridControl</param>
        public DataGridLookupTable3DRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr, string label, Action<IControlDescriptor> editValueDelegate, Action endEditValueDelegate) :
                base(toolParameterName, label, paramDescriptor, descrPrvdr, endEditValueDelegate)
        {
            // Only stored here; nothing in this class invokes it.
            this.EditValueDelegate = editValueDelegate;

            // paramDescriptor must be a LookupTableDescriptor with at least two index arrays.
            // Another type makes the as-cast null. Fewer than two arrays makes the read at index 1
            // fail.
            LookupTableDescriptor lookupTableDescriptor = paramDescriptor as LookupTableDescriptor;
            // Index array 0 supplies the vertical label and index array 1 the horizontal label.
            // The table and the chart constructors both receive them in vertical-then-horizontal
            // order.
            LocalizedString verticalIndexLabel = new LocalizedString(lookupTableDescriptor.IndexArrayDescriptors[0].Name.LastSubName);
            LocalizedString horizontalIndexLabel = new LocalizedString(lookupTableDescriptor.IndexArrayDescriptors[1].Name.LastSubName);
            LocalizedString outputLabel = new LocalizedString(lookupTableDescriptor.OutputArrayDescriptor.Name.LastSubName);

            LookupTable3DDescriptor lookupTable3DDescr = new LookupTable3DDescriptor(verticalIndexLabel, horizontalIndexLabel, outputLabel, toolParameterName, lookupTableDescriptor);
            // Size and location are both left as NaN pairs. The descriptor is positioned by the
            // grid it is added to below.
            lookupTable3DDescr.Size = new SerializableSize(double.NaN, double.NaN);
            lookupTable3DDescr.Location = new SerializablePoint(double.NaN, double.NaN);
            // All three help sections (horizontal index, vertical index and output) use the Sid
            // description; the chart repeats this setting below.
            lookupTable3DDescr.HorizontalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DDescr.VerticalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DDescr.OutputHelpInformation.UseSidDescription = true;

            // A range-indexed table gets a 1×1 grid holding only the table, with no chart,
            // splitter or name synchronization, and the constructor returns early.
            if(lookupTableDescriptor.IsRangeIndexing)
            {
                GridLayoutDescriptor lookupGridLayout = new GridLayoutDescriptor(1,1);
                lookupGridLayout.AddChild(lookupTable3DDescr);
                this.ControlDescriptor = lookupGridLayout;
                return;
            }

            LookupTable3DChartDescriptor lookupTable3DChartDescr = new LookupTable3DChartDescriptor(new LocalizedString(verticalIndexLabel),
                                                                                                      new LocalizedString(horizontalIndexLabel),
                                                                                                      new LocalizedString(outputLabel),
                                                                                                      toolParameterName,
                                                                                                      lookupTableDescriptor);
            lookupTable3DChartDescr.HorizontalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DChartDescr.VerticalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DChartDescr.OutputHelpInformation.UseSidDescription = true;

            GridLayoutDescriptor layoutDescriptor;
            // The side-by-side layout is chosen only for a tall, narrow table: at least 25 rows
            // and fewer than 10 columns. For example, 30 rows by 8 columns goes horizontal. Both
            // 30 by 12 and 10 by 5 go vertical, with the chart stacked below the table.
            if(lookupTable3DDescr.Rows >= 25 && lookupTable3DDescr.Columns < 10)
            {
                layoutDescriptor = CreateHorizontalLayout(lookupTable3DDescr, lookupTable3DChartDescr);
            }
            else
            {
                layoutDescriptor = CreateVerticalLayout(lookupTable3DDescr, lookupTable3DChartDescr);
            }
            // Registers the table and the chart together for parameter-name synchronization in
            // whichever layout was chosen; both share toolParameterName.
            layoutDescriptor.AddParameterNameSynchronization(new List<IParameterNameSynchronizer>()
            {
                lookupTable3DDescr,
                lookupTable3DChartDescr
            });

            this.ControlDescriptor = layoutDescriptor;               
        }

        #endregion

        #region - Properties -

        /// <summary>
        /// Reports the horizontal index format of the first LookupTable3DDescriptor child as the
        /// row's format. Returns default(NumberFormat) when no such child exists.
        /// </summary>
        public NumberFormat NumberFormat
        {
            get
            {                
                foreach (var child in this.ControlDescriptor.Children)
                {
                    if(child is LookupTable3DDescriptor)
                    {
                        return (child as LookupTable3DDescriptor).HorizontalIndexNumberFormat;
                    }
                }
                return default(NumberFormat);
            }
            // Pushes the value into all three formats (horizontal index, vertical index and
            // output) of the table and, if present, of the chart. The splitter is skipped. A
            // range-indexed row has only the table.
            set
            {
                foreach (var child in this.ControlDescriptor.Children)
                {
                    if(child is LookupTable3DDescriptor)
                    {
                        (child as LookupTable3DDescriptor).HorizontalIndexNumberFormat = value;
                        (child as LookupTable3DDescriptor).VerticalIndexNumberFormat = value;
                        (child as LookupTable3DDescriptor).OutputNumberFormat = value;
                    }
                    else if(child is LookupTable3DChartDescriptor)
                    {
                        (child as LookupTable3DChartDescriptor).HorizontalIndexNumberFormat = value;
                        (child as LookupTable3DChartDescriptor).VerticalIndexNumberFormat = value;
                        (child as LookupTable3DChartDescriptor).OutputNumberFormat = value;
                    }
                }

                // Signalled once after every child has been visited.
                this.SignalPropertyChanged("NumberFormat");
            }
        }

        public Action<IControlDescriptor> EditValueDelegate { get; private set; }

        public IControlDescriptor ControlDescriptor { get; private set; }

        #endregion

        #region - Abstract Implementations -

        public override string ImageResourceKey
        {
            get { return "Table3DTreeXAML"; }
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return GetSearchableProperties(this.ImageResourceKey, parents);
        }

        #endregion

        #region - Private Methods -

        /// <summary>
        /// Places the table, a splitter 3 units wide with NaN height, and the chart across a single
        /// row. Columns 0 and 2 each weigh 0.5, so the table and the chart get equal proportional
        /// widths. The row fills the available height with weight 1.0.
        /// </summary>
        private GridLayoutDescriptor CreateHorizontalLayout(ILayoutPropertyProvider lookupTableDescr, ILayoutPropertyProvider lookupTableChartDescr)
        {
            GridLayoutDescriptor layoutDescriptor = new GridLayoutDescriptor(1, 3);

            layoutDescriptor.Columns[0].Width = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            layoutDescriptor.Columns[2].Width = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            layoutDescriptor.Rows[0].Height = new GridCellSize(1.0, GridCellSize.GridLengthUnit.Proportional);

            layoutDescriptor.AddChild(lookupTableDescr, 0, 0);
            layoutDescriptor.AddChild(new GridSplitterDescriptor(new SerializableSize(3, double.NaN)), 0, 1);
            layoutDescriptor.AddChild(lookupTableChartDescr, 0, 2);

            return layoutDescriptor;
        }

        /// <summary>
        /// Stacks the table, the splitter and the chart in a single column. Rows 0 and 2 each weigh
        /// 0.5, so the table and the chart get equal proportional heights. The splitter in row 1 is
        /// 3 units high with NaN width, and the column takes weight 1.0.
        /// </summary>
        private GridLayoutDescriptor CreateVerticalLayout(ILayoutPropertyProvider lookupTableDescr, ILayoutPropertyProvider lookupTableChartDescr)
        {
            GridLayoutDescriptor layoutDescriptor = new GridLayoutDescriptor(3, 1);

            layoutDescriptor.Rows[0].Height = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            layoutDescriptor.Rows[2].Height = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            layoutDescriptor.Columns[0].Width = new GridCellSize(1.0, GridCellSize.GridLengthUnit.Proportional);

            layoutDescriptor.AddChild(lookupTableDescr, 0, 0);
            layoutDescriptor.AddChild(new GridSplitterDescriptor(new SerializableSize(double.NaN, 3)), 1, 0);
            layoutDescriptor.AddChild(lookupTableChartDescr, 2, 0);

            return layoutDescriptor;
        }

        #endregion
    }
}
