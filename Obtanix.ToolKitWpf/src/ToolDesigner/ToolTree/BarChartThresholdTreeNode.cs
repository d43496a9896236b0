/*
 * Shows one bar chart threshold as a tree node. The label comes from the threshold and the icon
 * key comes from its above-colour. The node listens to the threshold's PropertyChanged so the icon
 * refreshes when that colour changes, and it stops listening in Dispose. It also registers a type
 * description provider on the threshold instance. Threshold nodes cannot be copied and never
 * accept a paste.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class BarChartThresholdTreeNode : ToolGraphTreeNode
	{
		private Threshold _threshold;

		public BarChartThresholdTreeNode(ToolTreeFactory toolTreeFactory, Threshold threshold, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(toolTreeFactory, () => threshold.Label.ToString(), threshold, null, parent, selectionService, userInteraction)
		{
			_threshold = threshold;

			// This subscription is what keeps the icon in step with AboveColor; Dispose removes it
			// so the threshold does not keep this node alive.
			_threshold.PropertyChanged += _threshold_PropertyChanged;

			// Registers a provider on this particular threshold object, not on its type, so
			// property views of this instance go through the factory's description.
			TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(null, null, 1), threshold);
		}

		public override void Dispose()
		{
			base.Dispose();
			_threshold.PropertyChanged -= _threshold_PropertyChanged;
		}

		public override bool IsCopySupported => false;

		public override bool CanPaste(IToolGraphNode node) => false;

		#region IThemedIcon
		/// <summary>
		/// Each distinct ARGB value gives a distinct key, so thresholds with different
		/// above-colours ask for different icon resources.
		/// </summary>
		public override string ImageResourceKey => $"BarChartThreshold{_threshold.AboveColor.ArgbValue}";
		#endregion
		/// <summary>
		/// When the AboveColor changes call signalproperty changed to update the TreeView items icon.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _threshold_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "AboveColor")
			{
				SignalPropertyChanged(nameof(ImageResourceKey));
			}
		}
	}
}
