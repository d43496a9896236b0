/*
 * Shows an XY chart as a tree node whose name and attributes come from VisualAttributes built over
 * the chart descriptor. The chart node itself cannot be moved up or down. Creating a new item is
 * allowed when the node is not selected, and otherwise the parent node decides. Reordering of the
 * chart's children is left to its collection nodes.
 */
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// A tree node to represent a XYChart
    /// </summary>
    public class XYChartTreeNode : ToolGraphTreeNode
    {
        private readonly XYChartViewDescriptor _xYChartDescriptor;

        #region ctors

        public XYChartTreeNode(ToolTreeFactory toolTreeFactory, XYChartViewDescriptor xYChartDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, new VisualAttributes(xYChartDescriptor), xYChartDescriptor, parent, selectionService, userInteraction)
        {
            _xYChartDescriptor = xYChartDescriptor;
        }

        #endregion //ctors

        #region private methods

        /// <summary>
        /// This empty override replaces the base behavior, because the data series collection node
        /// keeps the child order in step.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
            //No big deal here, don't throw an exception
        }

        public override bool IsMoveDownSupported
        {
            get
            {
                return false;
            }
        }

        public override bool IsMoveUpSupported
        {
            get
            {
                return false;
            }
        }

        public override bool IsCreateNewSupported
        {
            get
            {
                // This uses the same rule as the data series node: it is allowed unless selected,
                // and otherwise defers to the parent.
                return !IsSelected || Parent.IsCreateNewSupported;
            }
        }
        #endregion
    }
}
