/*
 * Represents the collection of data points under one data series in the tool tree. Creating a
 * sub-item adds a point at (0, 0) to the series. When the series raises ChildrenOrderChanged, the
 * child nodes are rearranged to follow DataPoints, using the same procedure as the series
 * collection node. The node's tree selection is forwarded to the toolkit selection service, and
 * the order subscription is removed in Dispose.
 */
using System;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.PlottingData;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// An XYChart child collection for DataPoints
    /// </summary>
    public class XYChartDataSeriesChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        #region private fields

        private readonly DataSeries _dataSeries;
        private readonly ToolKitSelectionService _toolKitSelectionService;

        #endregion

        #region ctors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSeries"></param>
        /// <param name="parent"></param>
        /// <param name="nodeName"></param>
        /// <param name="childNodeType"></param>
        /// <param name="selectionService"></param>
        public XYChartDataSeriesChildCollectionTreeNode(DataSeries dataSeries, ToolTreeNode parent, string nodeName, Type childNodeType, ToolKitSelectionService selectionService)
            : base(dataSeries, parent, nodeName, childNodeType)
        {
            _dataSeries = dataSeries;
            // This subscription keeps the series referencing this node until Dispose removes it.
            _dataSeries.ChildrenOrderChanged += DataSeriesChildrenOrderChanged;
            _toolKitSelectionService = selectionService;
        }

        #endregion

        #region Implementation of DisposableBase

        public override void Dispose()
        {
            base.Dispose();

            _dataSeries.ChildrenOrderChanged -= DataSeriesChildrenOrderChanged;
        }

        #endregion

        #region public methods

        public override void CreateNewSubItem()
        {
            // Every new point starts at the origin, so points added one after another all start at
            // (0, 0) until they are edited.
            var point = new DataPoint(0, 0);
            _dataSeries.AddChild(point);
        }

        #endregion

        #region events

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();

            // Select and Deselect keep the selection service in step with the tree selection of
            // this node.
            if (IsSelected)
            {
                _toolKitSelectionService.Select(this, null);
            }
            else
            {
                _toolKitSelectionService.Deselect(this);
            }
        }

        #endregion //events

        /// <summary>
        /// Each point with a matching node is moved to the next index, and points without a node
        /// are skipped and use no index. For example, with DataPoints [P, Q] and nodes [Q, P], P
        /// moves from 1 to 0.
        /// </summary>
        private void DataSeriesChildrenOrderChanged()
        {
            var index = 0;

            foreach (DataPoint dataPoint in _dataSeries.DataPoints)
            {
                var toolGraphTreeNode = (ToolGraphTreeNode) ChildNodes.FirstOrDefault(deviceTreeNode => ((ToolGraphTreeNode) deviceTreeNode).GraphNode == dataPoint);
                if (toolGraphTreeNode != null)
                {
                    ChildNodes.Move(ChildNodes.IndexOf(toolGraphTreeNode), index);
                    index++;
                }
            }
        }
    }
}
