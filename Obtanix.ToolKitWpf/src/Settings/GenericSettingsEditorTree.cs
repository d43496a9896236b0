using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The settings of a generic settings editor panel by their name spaces, under a hidden root.
    /// </summary>
    public class GenericSettingsEditorTree : DelimitedNameTree
    {
        public GenericSettingsEditorTree() : base(new GenericSettingsEditorFolderNodeFactory(), string.Empty)
        {
        }

        public List<GenericSettingsEditorLeafNode> AllLeafNodes => AllNodes.OfType<GenericSettingsEditorLeafNode>().ToList();
    }
}
