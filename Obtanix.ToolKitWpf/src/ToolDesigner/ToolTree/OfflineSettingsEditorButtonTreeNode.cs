/*
 * Tree node for an offline editor button, built on SettingsEditorTreeNode. Its name, icon and
 * tooltip come from the button descriptor, and copying is allowed. The tooltip is empty while the
 * first device's default SID document is present and reads "Specification not found" when it is
 * missing.
 */
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class OfflineSettingsEditorButtonTreeNode : SettingsEditorTreeNode
	{
		private readonly OfflineEditorButtonDescriptor _offlineEditorButtonDescriptor;

		public OfflineSettingsEditorButtonTreeNode(ToolTreeFactory toolTreeFactory, OfflineEditorButtonDescriptor offlineEditorButtonDescriptor, ToolKitSelectionService selectionService, ToolTreeNode parent, ToolDocument toolDocument, IUserInteraction userInteraction)
		: base(toolTreeFactory, offlineEditorButtonDescriptor, selectionService, toolDocument, parent, userInteraction)
		{
			_offlineEditorButtonDescriptor = offlineEditorButtonDescriptor;
		}
		public override string Name => _offlineEditorButtonDescriptor.DisplayName;
		/// <summary>
		/// Overrides the base answer and allows copying this node.
		/// </summary>
		public override bool IsCopySupported => true;
		public override string ImageResourceKey => _offlineEditorButtonDescriptor.ImageResourceKey;
			
		/// <summary>
		/// Only the first device map is checked, so the descriptor must have at least one; a null
		/// tooltip means nothing is shown.
		/// </summary>
		public override string ToolTip => _offlineEditorButtonDescriptor.ToolDeviceToSidSpecificationsMaps[0].DefaultSidDescriptionToSidDocumentMap.SidDocument != null ? null : "Specification not found";
	}
}
