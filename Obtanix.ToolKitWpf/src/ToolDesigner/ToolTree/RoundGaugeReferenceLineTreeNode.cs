/*
 * Tree node for a single round-gauge reference line, labelled by the line's ToString and shown
 * with an icon chosen by its colour. Copy and paste are disabled.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class RoundGaugeReferenceLineTreeNode : ToolGraphTreeNode
	{
		private ReferenceLine _referenceLine;

		public RoundGaugeReferenceLineTreeNode(ToolTreeFactory toolTreeFactory, ReferenceLine referenceLine, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
        : base(toolTreeFactory, () => referenceLine.ToString(), referenceLine, null, parent, selectionService, userInteraction)
		{
			_referenceLine = referenceLine;
            _referenceLine.PropertyChanged += ReferenceLineChanged;
            // Registers a type description provider for this reference line instance.
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(null, null, 1), referenceLine);
		}

		public override void Dispose()
		{
			base.Dispose();
			_referenceLine.PropertyChanged -= ReferenceLineChanged;
		}

		public override bool IsCopySupported => false;

		public override bool CanPaste(IToolGraphNode node)
		{
			return false;
		}

		/// <summary>
		/// If ArgbValue is 255, the key is "RoundGaugeReferenceLine255", so each colour needs its
		/// own resource.
		/// </summary>
		public override string ImageResourceKey => $"RoundGaugeReferenceLine{_referenceLine.ReferenceLineColor.ArgbValue}";

		private void ReferenceLineChanged(object sender, PropertyChangedEventArgs e)
		{
			// Raised for any property change on the line, not only colour, so the icon key is
			// re-read each time.
			SignalPropertyChanged("ImageResourceKey");
		}
	}
}
