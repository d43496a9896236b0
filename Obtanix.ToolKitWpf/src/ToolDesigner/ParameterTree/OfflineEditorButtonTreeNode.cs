/*
 * Tree node for one offline editor button: its name is the descriptor's ButtonText converted to a
 * string on each read, its icon key is fixed, and it exposes the typed descriptor.
 */
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ParameterTree
{
    public class OfflineEditorButtonTreeNode : OfflineSettingsEditorTreeNode
    {
        public OfflineEditorButtonTreeNode(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor)
            : base(() => offlineEditorButtonDescriptor.ButtonText.ToString(), offlineEditorButtonDescriptor, "OfflineEditorButtonTreeXAML")
        {
            OfflineEditorButtonDescriptor = offlineEditorButtonDescriptor;
        }

        public OfflineEditorButtonDescriptor OfflineEditorButtonDescriptor
        {
            get;
        }
    }
}
