/*
 * Wraps a SearchableProperty that matched in the generic settings tree and passes its text, name,
 * icon key and matches through unchanged. Navigation marks the property as highlighted on the
 * searchable node, expands the tree path, then lets the node navigate. ClearHighlight removes the
 * mark.
 */
using System.Text.RegularExpressions;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Search
{
    public class GenericSettingsSearchResultItem : GenericSettingsSearchResultItemBase
    {
        private readonly SearchableProperty _searchableProperty;
        private readonly ITreeSearchable _treeSearchable;

        public GenericSettingsSearchResultItem(TreeNode parentNode, SearchableProperty searchableProperty, ITreeSearchable treeSearchable)
            : base(parentNode)
        {
            _searchableProperty = searchableProperty;
            _treeSearchable = treeSearchable;
        }

        public override string FullText => _searchableProperty.FullText;

        public override string DisplayablePropertyName => _searchableProperty.DisplayablePropertyName;

        public override string ImageResourceKey => _searchableProperty.ImageResourceKey;

        public override MatchCollection MatchingTextValues => _searchableProperty.MatchingTextValues;

        public override void Navigate()
        {
            // The highlight is assigned before any navigation, so it is already in place when the
            // searchable node's Navigate runs.
            _treeSearchable.HighlightedProperty = _searchableProperty;

            base.Navigate();

            _treeSearchable.Navigate();
        }

        public override void ClearHighlight()
        {
            _treeSearchable.HighlightedProperty = null;
        }
    }
}
