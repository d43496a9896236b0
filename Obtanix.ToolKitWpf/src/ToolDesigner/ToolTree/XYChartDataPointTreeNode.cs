/*
 * Shows a single data point of an XY chart data series as a tree node named "[x][y]" from the
 * ValueAsString of its X and Y descriptors. Its icon key is derived from the owning series' color.
 * Property change handlers on both descriptors and on the series refresh the Name and
 * ImageResourceKey bindings, and Dispose removes those handlers. Copying and pasting are disabled
 * for points.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// A tree node to represent a XYChart's DataPoint.
    /// </summary>
    public class XYChartDataPointTreeNode : ToolGraphTreeNode
    {
        /// <summary>
        /// The series is kept only to read its color for the icon and to listen for color changes.
        /// </summary>
        private readonly DataSeries _dataSeries;
        private readonly DataPoint _dataPoint;

        #region ctors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="toolTreeFactory"></param>
        /// <param name="dataSeries"></param>
        /// <param name="dataPoint"></param>
        /// <param name="parent"></param>
        /// <param name="selectionService"></param>
        public XYChartDataPointTreeNode(ToolTreeFactory toolTreeFactory, DataSeries dataSeries, DataPoint dataPoint, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => "[" + dataPoint.XDescriptor.ValueAsString + "][" + dataPoint.YDescriptor.ValueAsString + "]",
                dataPoint, null, parent, selectionService, userInteraction)
        {
            _dataPoint = dataPoint;
            // Both axes share one handler, and that handler reacts only to ValueAsString.
            _dataPoint.XDescriptor.PropertyChanged += DataPointPropertyChanged;
            _dataPoint.YDescriptor.PropertyChanged += DataPointPropertyChanged;

            _dataSeries = dataSeries;
            _dataSeries.PropertyChanged += DataSeriesChanged;

            //add a type description provider for the data point
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(), dataPoint);
        }

        #endregion //ctors

        #region Overrides of DisposableBase

        public override void Dispose()
        {
            // Handlers are detached before base disposal, so no notification reaches a node that
            // has already been disposed.
            _dataPoint.XDescriptor.PropertyChanged -= DataPointPropertyChanged;
            _dataPoint.YDescriptor.PropertyChanged -= DataPointPropertyChanged;

            _dataSeries.PropertyChanged -= DataSeriesChanged;

            base.Dispose();
        }

        #endregion

        public override string ImageResourceKey
        {
            get
            {
                // Uses the same key format as XYChartDataSeriesTreeNode, so a point shows the same
                // icon as its series, and recoloring the series changes the key.
                return $"XyChartDataSeries{_dataSeries.Color.ArgbValue}";
            }
        }

        #region Cut and copy support

        public override bool IsCopySupported
        {
            get { return false; }
        }

        public override bool CanPaste(IToolGraphNode node)
        {
            return false;
        }

        #endregion //Cut and copy support

        private void DataSeriesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a color change affects the icon key, so other series properties are ignored
            // here.
            if (e.PropertyName.Equals("Color"))
            {
                SignalPropertyChanged("ImageResourceKey");
            }
        }

        private void DataPointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ValueAsString"))
            {
                // Raising Name makes the bound view re-run the constructor's name lambda, which
                // reads the current X and Y strings.
                SignalPropertyChanged("Name");
            }
        }
    }
}
