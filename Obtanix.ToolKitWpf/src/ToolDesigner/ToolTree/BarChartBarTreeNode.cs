/*
 * A tree node for one bar of a bar chart. Its name is read from the bar's label and refreshed when
 * the label changes, and the node can't be copied or take pasted nodes.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Tree node of one bar of a bar chart, named after its label.
    /// </summary>
    public class BarChartBarTreeNode : ToolGraphTreeNode
    {
        private readonly Bar _bar;

        /// <summary>
        /// The name is passed as a delegate, so the label is read each time it is needed. A null
        /// label gives a null name.
        /// </summary>
        public BarChartBarTreeNode(ToolTreeFactory toolTreeFactory, BarChartDescriptor barChartDescriptor, Bar bar, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => bar.Label?.ToString(), bar, barChartDescriptor.ImageResourceKey, parent, selectionService, userInteraction)
        {
            _bar = bar;
            // Paired with the unsubscribe in Dispose. Otherwise the bar's event would keep
            // referencing this node after it is gone.
            _bar.PropertyChanged += BarChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _bar.PropertyChanged -= BarChanged;
        }

        public override bool IsCopySupported => false;

        public override bool CanPaste(IToolGraphNode node) => false;

        private void BarChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a label change refreshes Name. Other bar properties don't affect the tree text.
            if (e.PropertyName == nameof(Bar.Label))
            {
                SignalPropertyChanged(nameof(Name));
            }
        }
    }
}
