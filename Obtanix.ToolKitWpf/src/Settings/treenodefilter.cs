/*
 * Text filter for a settings tree: folders are matched by name and leaves by parameter name, while
 * items of any other type are tested with a null name.
 */
using ActiproSoftware.Windows.Data.Filtering;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    public class TreeNodeFilter : StringFilterBase
    {
        public override DataFilterResult Filter(object item, object context)
        {
            var itemName = default(string);
            if (item is GenericSettingsEditorFolderNode folderNode)
            {
                itemName = folderNode.Name;
            }
            else if (item is GenericSettingsEditorLeafNode leafNode)
            {
                itemName = leafNode.RowDescriptorViewModel.ParameterName.ToString();
            }

            // A mismatch always rejects; a match returns the base class's configured included
            // result rather than a fixed value.
            if (FilterByString(itemName, this.Value) == false)
            {
                return DataFilterResult.Rejected;
            }
            return this.IncludedFilterResult;
        }
    }

}
