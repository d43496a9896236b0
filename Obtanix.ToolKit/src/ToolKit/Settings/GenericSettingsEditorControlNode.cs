/*
 * Tree nodes for a generic settings editor. Folder nodes group entries, while leaf nodes wrap one
 * DataGridRowDescriptorViewModel. A leaf lists searchable properties taken from its row descriptor
 * and tracks which property a search highlighted on that descriptor. It navigates by passing a
 * path built from its ancestors' names to a callback supplied at construction.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Offers Identifier, RowDescriptorViewModel and HighlightedIdentifierText like the leaf node,
    /// but the last two are always null and ToString is always empty, so a folder carries no row
    /// and no highlight.
    /// </summary>
    public class GenericSettingsEditorFolderNode : FolderTreeNode
    {
        public GenericSettingsEditorFolderNode(string name, TreeNode parent) : base(name, parent) { }

        public string Identifier => Name;

        public DataGridRowDescriptorViewModel RowDescriptorViewModel => null;

        public MatchCollection HighlightedIdentifierText => null;

        public override string ToString()
        {
            return string.Empty;
        }
    }

    public class GenericSettingsEditorLeafNode : TreeNode, ITreeSearchable, IParameterAssociate, IDeviceAssociate, IImageResourceKeyProvider
    {
        private bool _isEditing;
        private System.Action<string> _navigate;

        /// <summary>
        /// Joins ancestor names in GetFullPath; for example, a folder A holding a leaf X gives
        /// "A..X".
        /// </summary>
        public const string PathSeparator = "..";

        public GenericSettingsEditorLeafNode(string name, TreeNode parent, DataGridRowDescriptorViewModel rowDescriptorVm, System.Action<string> navigate) : base(name, parent)
        {
            RowDescriptorViewModel = rowDescriptorVm;
            // Leaves start included in filtering; the flag is publicly settable.
            IncludedInFiltering = true;
            _navigate = navigate;
        }

        public string Identifier => Name;

        /// <summary>
        /// Null when there is no row view model or when its descriptor does not provide an image
        /// key.
        /// </summary>
        public override string ImageResourceKey => (RowDescriptorViewModel?.RowDescriptor as IImageResourceKeyProvider)?.ImageResourceKey;

        public bool IsEditing
        {
            get => _isEditing;
            set { _isEditing = value; SignalPropertyChanged(nameof(IsEditing)); }
        }

        public bool IncludedInFiltering { get; set; }

        public DataGridRowDescriptorViewModel RowDescriptorViewModel { get; }

        public SearchableProperty HighlightedProperty
        {
            get => RowDescriptorViewModel.RowDescriptor.HighlightedProperty;
            // The highlight is stored on the row descriptor, not the node. Both notifications are
            // raised because HighlightedIdentifierText is derived from it.
            set
            {
                RowDescriptorViewModel.RowDescriptor.HighlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
                SignalPropertyChanged(nameof(HighlightedIdentifierText));
            }
        }

        public MatchCollection HighlightedIdentifierText
        {
            // Yields matches only when the highlight is on the property named "Identifier", which
            // is the first entry from GetSearchableProperties; highlights on units, description,
            // help or parameter name give null.
            get => HighlightedProperty?.PropertyName == nameof(Identifier) ? HighlightedProperty.MatchingTextValues : null;
        }

        public ParameterName ParameterName
        {
            get => RowDescriptorViewModel.ParameterName;
            // Only readable through this node; assigning throws NotSupportedException, as does the
            // DeviceName setter below.
            set => throw new System.NotSupportedException();
        }

        public DeviceName DeviceName
        {
            get => RowDescriptorViewModel.DeviceName;
            set => throw new System.NotSupportedException();
        }

        public IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // Six properties, each with its own search info built from the same descriptor and
            // parents stack. Values are supplied as lambdas, so they are read when the search
            // evaluates them. The two help entries use literal names rather than nameof.
            return new List<SearchableProperty>
            {
                new StringSearchableProperty(this, nameof(Identifier), () => Identifier, null, this.ImageResourceKey,
                    new ToolGraphNodeSearchInfo(RowDescriptorViewModel.RowDescriptor, parents),
                    SearchableProperty.PropertyCategory.Identifier),

                new LocaliazedStringSearchableProperty(this, nameof(RowDescriptorViewModel.RowDescriptor.Units), () => RowDescriptorViewModel.RowDescriptor.Units, null, this.ImageResourceKey,
                    new ToolGraphNodeSearchInfo(RowDescriptorViewModel.RowDescriptor, parents),
                    SearchableProperty.PropertyCategory.Units),

                new LocaliazedStringSearchableProperty(this, nameof(RowDescriptorViewModel.RowDescriptor.Description), () => RowDescriptorViewModel.RowDescriptor.Description, null, this.ImageResourceKey,
                    new ToolGraphNodeSearchInfo(RowDescriptorViewModel.RowDescriptor, parents),
                    SearchableProperty.PropertyCategory.Description),

                new LocaliazedStringSearchableProperty(this, "Help Text", () => RowDescriptorViewModel.RowDescriptor.HelpInformation.Description, null, this.ImageResourceKey,
                    new ToolGraphNodeSearchInfo(RowDescriptorViewModel.RowDescriptor, parents),
                    SearchableProperty.PropertyCategory.Help),

                new StringSearchableProperty(this, "Help Link", () => RowDescriptorViewModel.RowDescriptor.HelpInformation.HelpLink, null, this.ImageResourceKey,
                    new ToolGraphNodeSearchInfo(RowDescriptorViewModel.RowDescriptor, parents),
                    SearchableProperty.PropertyCategory.Help),

                new ParameterNameSearchableProperty(this, nameof(RowDescriptorViewModel.ParameterName), () => RowDescriptorViewModel.RowDescriptor.ParameterName, null, this.ImageResourceKey,
                    new ToolGraphNodeSearchInfo(RowDescriptorViewModel.RowDescriptor, parents),
                    SearchableProperty.PropertyCategory.ParameterName)
            };
        }

        public void Navigate()
        {
            // The path goes to the callback first; afterwards HighlightedProperty is signalled so
            // bindings re-read the highlight on the row descriptor.
            _navigate.Invoke(GetFullPath());
            SignalPropertyChanged(nameof(HighlightedProperty));
        }

        private string GetFullPath()
        {
            var fullPath = Name;

            // The loop stops at the ancestor that has no parent, so the root's name is left out.
            // Example: root R > A > B > leaf X. B's parent is A, giving "B..X"; A's parent is R,
            // giving "A..B..X"; R has no parent, so the result is "A..B..X".
            for (var tnode = this.Parent; tnode.Parent != null; tnode = tnode.Parent)
            {
                fullPath = tnode.Name + PathSeparator + fullPath;
            }

            return fullPath;
        }
    }
}
