/*
 * Shared base for generic settings search results. It keeps the tree node under which the hit was
 * found and uses it as the navigation object. From that node's ancestors it builds a dotted page
 * name, and on Navigate it expands those ancestors. Subclasses supply the text, name, icon,
 * matches and highlight clearing, and text replacement does nothing here.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Search
{
    public abstract class GenericSettingsSearchResultItemBase : ISearchResultItem
    {
        private readonly TreeNode _parentNode;

        public abstract string FullText { get; }

        public abstract string DisplayablePropertyName { get; }

        public abstract string ImageResourceKey { get; }

        public abstract MatchCollection MatchingTextValues { get; }

        public GenericSettingsSearchResultItemBase(TreeNode parentNode)
        {
            _parentNode = parentNode;
        }

        public object NavigationObject
        {
            get
            {
                return _parentNode;
            }
        }

        public string PageName
        {
            get
            {
                // Names are gathered from the node up to the root. The root's name, which is the
                // last entry, is then dropped. For node C under B under root A, the list is [C, B,
                // A], the loop runs from index 1 down to 0, and the result is "B.C".
                List<string> parentNodeNames = new List<string>();
                parentNodeNames.Add(_parentNode.Name);

                for(var parent = _parentNode.Parent; parent != null; parent = parent.Parent)
                {
                    parentNodeNames.Add(parent.Name);
                }

                // A node with no parent keeps its own name, since dropping the root would leave
                // nothing.
                if (parentNodeNames.Count == 1)
                {
                    return _parentNode.Name;
                }

                StringBuilder builder = new StringBuilder();
                for (var i = (parentNodeNames.Count - 2); i >= 0; i--)
                {
                    builder.Append(parentNodeNames[i] + ".");
                }

                var fullName = builder.ToString();

                // Removes the trailing dot the loop leaves after the last name.
                return fullName.Substring(0, fullName.Length - 1);
            }
        }

        public string ViewName { get { return null; } }

        public string ReplacementError { get; set; }

        public bool MayNotBeVisible => false;

        public SearchContext SearchContext { get; set; }

        public virtual void Navigate()
        {
            ExpandParentNodes(_parentNode);
        }

        /// <summary>
        /// Expands each node that has children, from the given node up to the root; nodes already
        /// expanded are left as they are.
        /// </summary>
        private void ExpandParentNodes(TreeNode node)
        {
            if (node.ChildCount > 0 && !node.IsExpanded)
            {
                node.IsExpanded = true;
            }

            if (node.Parent != null)
            {
                ExpandParentNodes(node.Parent);
            }
        }

        public void ReplaceText(string replacementText)
        {
            
        }

        public abstract void ClearHighlight();
    }
}
