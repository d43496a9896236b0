/*
 * Represents the collection of data series under an XY chart in the tool tree. New series get a
 * name from the current series count and a random color weighted against the colors already
 * visible on the chart. When the chart descriptor raises ChildrenOrderChanged, the child nodes are
 * rearranged to match the order of the descriptor's Data. The tree selection state of this node is
 * forwarded to the toolkit selection service, and the event subscription made in the constructor
 * is removed again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting3D.Extensions;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// An XYChart child collection for DataSeries
    /// </summary>
    public class XYChartChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        #region private fields

        private readonly XYChartViewDescriptor _xYChartDescriptor;
        private readonly IServiceProvider _serviceProvider;
        private readonly ToolKitSelectionService _toolKitSelectionService;

        #endregion

        #region ctors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xYChartDescriptor"></param>
        /// <param name="parent"></param>
        /// <param name="nodeName"></param>
        /// <param name="childNodeType"></param>
        /// <param name="selectionService"></param>
        /// <param name="serviceProvider"></param>
        public XYChartChildCollectionTreeNode(XYChartViewDescriptor xYChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType, ToolKitSelectionService selectionService, IServiceProvider serviceProvider)
            : base(xYChartDescriptor, parent, nodeName, childNodeType)
        {
            _xYChartDescriptor = xYChartDescriptor;
            _serviceProvider = serviceProvider;
            // The descriptor holds a reference to this node through this handler until Dispose
            // unsubscribes it.
            _xYChartDescriptor.ChildrenOrderChanged += XYChartViewDescriptorChildrenOrderChanged;
            _toolKitSelectionService = selectionService;
        }

        #endregion

        #region Implementation of DisposableBase

        public override void Dispose()
        {
            base.Dispose();

            _xYChartDescriptor.ChildrenOrderChanged -= XYChartViewDescriptorChildrenOrderChanged;
        }

        #endregion

        #region public methods

        public override void CreateNewSubItem()
        {
            // The name uses the count before the new series is added, so with two series present
            // the new one is called "DataSeries 2".
            var dataSeries = new DataSeries("DataSeries " + _xYChartDescriptor.Data.Count, _serviceProvider);
            // The candidate colors come from GetColorRatios, and the background passed here is the
            // same one that list starts with.
            dataSeries.Color = SerializableColor.GetRandomColor(GetColorRatios(), 75, GetVisiblePlotBackgroundColor());

            _xYChartDescriptor.AddChild(dataSeries);
        }

        #endregion

        #region events

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();

            // Mirrors the tree selection into the shared selection service, so that selecting this
            // node there deselects it only when the tree deselects it.
            if (IsSelected)
            {
                _toolKitSelectionService.Select(this, null);
            }
            else
            {
                _toolKitSelectionService.Deselect(this);
            }
        }

        #endregion

        /// <summary>
        /// Builds a weighted list of colors already on the chart: the visible background with
        /// weight 4, the grid lines with weight 1, and each existing series with weight 2. For
        /// example, with three series the list has five entries.
        /// </summary>
        private List<ColorRatio> GetColorRatios()
        {
            List<ColorRatio> colorRatios = new List<ColorRatio>();
            colorRatios.Add(new ColorRatio(GetVisiblePlotBackgroundColor(), 4));
            colorRatios.Add(new ColorRatio(_xYChartDescriptor.GridLineColor, 1));

            foreach (DataSeries dataSeries in _xYChartDescriptor.Data)
            {
                colorRatios.Add(new ColorRatio(dataSeries.Color, 2));
            }

            return colorRatios;
        }
        /// <summary>
        /// Uses the grid fill if its primary color is opaque, otherwise the chart background if
        /// that is opaque, and otherwise the default WPF background color.
        /// </summary>
        private SerializableColor GetVisiblePlotBackgroundColor()
        {
            if (_xYChartDescriptor.GridBackgroundFill.PrimaryColor.IsOpaque)
            {
                return _xYChartDescriptor.GridBackgroundFill.PrimaryColor;
            }
            else if (_xYChartDescriptor.BackgroundFill.PrimaryColor.IsOpaque)
            {
                return _xYChartDescriptor.BackgroundFill.PrimaryColor;
            }

            return new SerializableColor(WpfPresentationFactoryBase.DefaultBackgroundColor.ToArgb());
        }

        /// <summary>
        /// Walks Data in order and moves each matching child node to the next free index. Series
        /// without a node are skipped and use no index, so unmatched nodes end up after the matched
        /// ones. For example, with Data [A, B] and nodes [B, A], A moves from 1 to 0, and B is then
        /// already at 1.
        /// </summary>
        private void XYChartViewDescriptorChildrenOrderChanged()
        {
            var index = 0;

            foreach (DataSeries dataSeries in _xYChartDescriptor.Data)
            {
                // The cast assumes every child node is a ToolGraphTreeNode, and any other node
                // type throws InvalidCastException.
                var toolGraphTreeNode = (ToolGraphTreeNode) ChildNodes.FirstOrDefault(deviceTreeNode => ((ToolGraphTreeNode) deviceTreeNode).GraphNode == dataSeries);
                if (toolGraphTreeNode != null)
                {
                    ChildNodes.Move(ChildNodes.IndexOf(toolGraphTreeNode), index);
                    index++;
                }
            }
        }
    }
}
