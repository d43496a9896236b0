/*
 * Shows one reference line of a bar chart as a tree node named by the line's text, and keeps that
 * name current. The constructor subscribes to the line's PropertyChanged, each change re-raises
 * Name, and Dispose unsubscribes. The node offers no copy and refuses every paste.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Tree node of one reference line of a bar chart.
    /// </summary>
    public class BarChartReferenceLineTreeNode : ToolGraphTreeNode
    {
        private readonly ReferenceLine _referenceLine;

        public BarChartReferenceLineTreeNode(ToolTreeFactory toolTreeFactory, ReferenceLine referenceLine, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => referenceLine.ToString(), referenceLine, null, parent, selectionService, userInteraction)
        {
            _referenceLine = referenceLine;
            _referenceLine.PropertyChanged += ReferenceLineChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing keeps the line's event from still referencing this discarded node.
            _referenceLine.PropertyChanged -= ReferenceLineChanged;
        }

        public override bool IsCopySupported => false;

        public override bool CanPaste(IToolGraphNode node) => false;

        private void ReferenceLineChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name comes from ToString(), so any property change, whatever its name, refreshes
            // it.
            SignalPropertyChanged(nameof(Name));
        }
    }
}
