/*
 * Shows one data series of an XY chart as a tree node, named after the series and using an icon
 * keyed on the series color. Copying and pasting are off. Creating a new item and moving items are
 * decided by whether this node or one of its points is selected. Move up and move down look only
 * at the selected nodes under the first child node, and a color change raises ImageResourceKey so
 * the icon updates.
 */
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// A tree node to represent a XYChart's DataSeries.
    /// </summary>
    public class XYChartDataSeriesTreeNode : ToolGraphTreeNode
    {
        private readonly DataSeries _dataSeries;

        #region ctors

        public XYChartDataSeriesTreeNode(ToolTreeFactory toolTreeFactory, DataSeries dataSeries, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => dataSeries.Name.ToString(), dataSeries, null, parent, selectionService, userInteraction)
        {
            _dataSeries = dataSeries;
            _dataSeries.PropertyChanged += DataSeriesChanged;

            //add a type description provider for the data series
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(), dataSeries);
        }

        #endregion //ctors

        #region Overrides of DisposableBase

        public override void Dispose()
        {
            _dataSeries.PropertyChanged -= DataSeriesChanged;

            base.Dispose();
        }

        #endregion

        public override string ImageResourceKey
        {
            get
            {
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

        public override bool IsCreateNewSupported
        {
            get
            {
                // When the series itself is not selected the command is allowed; when it is
                // selected, the parent collection node decides.
                return !IsSelected || Parent.IsCreateNewSupported;
            }
        }

        #endregion //Cut and copy support

        public override bool IsMoveUpSupported
        {
            get
            {
                if (IsSelected)
                {
                    return false;
                }

                // ChildNodes[0] is taken as the node that holds the data points; with no child
                // nodes this indexer throws.
                var selected = ChildNodes[0].ChildNodes.Where(node => node.IsSelected).ToList();
                // Moving is allowed only when every selected point can move up inside the series.
                // With no point selected, FirstOrDefault returns null, so the result is true.
                return selected.FirstOrDefault(node => !GraphNode.CanMoveChildUp(((ToolGraphTreeNode) node).GraphNode)) == null;
            }
        }

        public override bool IsMoveDownSupported
        {
            get
            {
                if (IsSelected)
                {
                    return false;
                }

                var selected = ChildNodes[0].ChildNodes.Where(node => node.IsSelected).ToList();
                // Same rule as moving up, checked with CanMoveChildDown for each selected point.
                return selected.FirstOrDefault(node => !GraphNode.CanMoveChildDown(((ToolGraphTreeNode) node).GraphNode)) == null;
            }
        }

        #region private methods

        /// <summary>
        /// Reordering is handled by the child collection node, so this override intentionally does
        /// nothing instead of running the base behavior.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
            //No big deal here, don't throw an exception
        }

        /// <summary>
        /// Only "Color" matters, because the icon key is derived from the series color.
        /// </summary>
        private void DataSeriesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Color"))
            {
                SignalPropertyChanged("ImageResourceKey");
            }
        }

        #endregion //private methods
    }
}
