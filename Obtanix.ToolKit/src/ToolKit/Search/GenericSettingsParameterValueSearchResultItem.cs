/*
 * Represents one parameter value found by the generic settings search. It holds the matched value
 * text and the regex matches the engine computed for it. On navigation it expands the tree path
 * above its parent node, then asks the searchable node to navigate itself.
 */
using System.Text.RegularExpressions;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Search
{
    public class GenericSettingsParameterValueSearchResultItem : GenericSettingsSearchResultItemBase
    {
        private readonly string _value;
        private readonly ITreeSearchable _treeSearchable;

        public GenericSettingsParameterValueSearchResultItem(TreeNode parentNode, string value, MatchCollection matchingTextValues, ITreeSearchable treeSearchable)
            : base(parentNode)
        {
            _value = value;
            MatchingTextValues = matchingTextValues;
            _treeSearchable = treeSearchable;
        }

        public override string FullText => _value;

        public override string DisplayablePropertyName => "Parameter Value";

        public override string ImageResourceKey
        {
            get
            {
                // Yields null when the searchable node does not implement
                // IImageResourceKeyProvider.
                return (_treeSearchable as IImageResourceKeyProvider)?.ImageResourceKey;
            }
        }

        public override void Navigate()
        {
            // Ancestors of the parent node are expanded before the searchable node's own Navigate
            // runs.
            base.Navigate();

            _treeSearchable.Navigate();
        }

        /// <summary>
        /// Set once at construction from the engine's regex.Matches(value); it is not recomputed
        /// later.
        /// </summary>
        public override MatchCollection MatchingTextValues
        {
            get; 
        }

        public override void ClearHighlight()
        {
            
        }
    }
}
