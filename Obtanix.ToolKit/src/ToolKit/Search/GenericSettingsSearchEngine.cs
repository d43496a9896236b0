/*
 * Walks a settings tree depth-first and collects search hits from child nodes that implement
 * ITreeSearchable and are included in filtering. Search clears one shared result list, then
 * recurses from the root's children. For each searchable node, GetSearchResults matches its
 * properties against the regex. When the ParameterValue category is requested and the node is a
 * parameter associate, it also asks the parameter document for matching values. The returned list
 * is the engine's own field, so the next Search call empties it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Search
{
    public sealed class GenericSettingsSearchEngine : ISearchEngine
    {
        private readonly TreeNode _rootNode;
        private readonly ISearchableParameterDocument _parameterDocument;
        private List<ISearchResultItem> _resultList = new List<ISearchResultItem>();

        public GenericSettingsSearchEngine(TreeNode treeRootNode, ISearchableParameterDocument parameterDocument)
        {
            _rootNode = treeRootNode;
            _parameterDocument = parameterDocument;
        }


        /// <summary>
        /// The engine offers no filtering and no scopes, and Search ignores its searchScope
        /// argument.
        /// </summary>
        public bool AllowSearchFiltering => false;

        public SearchScopeEnum[] AllowedSearchScopes => new SearchScopeEnum[0];


        public List<ISearchResultItem> Search(Regex regex, SearchScopeEnum searchScope, SearchableProperty.PropertyCategory[] categories)
        {
            _resultList.Clear();

            foreach (var node in _rootNode.Nodes)
            {
                Search(regex, node, categories);
            }

            return _resultList;
        }

        private void Search(Regex regex, TreeNode parentNode, SearchableProperty.PropertyCategory[] categories)
        {
            // Null children end that branch of the recursion quietly.
            if (parentNode == null)
            {
                return;
            }
            // Searchables are taken from the children of parentNode, so each result records
            // parentNode, not the searchable node itself, as its tree location.
            var searchables = parentNode.Nodes.OfType<ITreeSearchable>().Where(searchable => searchable.IncludedInFiltering);
            foreach (var searchable in searchables)
            {
                _resultList.AddRange(GetSearchResults(regex, searchable, parentNode, categories));
            }

            // Every child is visited whether or not it was searchable, so hits nested below a
            // searchable node are found too.
            foreach (var node in parentNode.Nodes)
            {
                Search(regex, node, categories);
            }
        }

        private IList<ISearchResultItem> GetSearchResults(Regex regex, ITreeSearchable searchable, TreeNode parentNode, SearchableProperty.PropertyCategory[] categories)
        {
            List<ISearchResultItem> results = new List<ISearchResultItem>();

            // A fresh empty parent stack is passed for each searchable.
            var searchableProperties = searchable.GetSearchableProperties(new Stack<IToolGraphNode>());
            foreach (var searchProperty in searchableProperties)
            {
                // The displayable-name callback returns the raw property name and ignores the
                // descriptor argument.
                if (searchProperty.IsMatch(regex, categories, (controlDescriptorName, propertyName) => propertyName))
                {
                    results.Add(new GenericSettingsSearchResultItem(parentNode, searchProperty, searchable));
                }
            }

            // Value hits are added after any property hits, so one node can yield both kinds of
            // result.
            if (categories.Contains(SearchableProperty.PropertyCategory.ParameterValue) && searchable is IParameterAssociate parameterWrapper)
            {
                foreach (var value in _parameterDocument.SearchValue(regex, parameterWrapper.ParameterName))
                {
                    results.Add(new GenericSettingsParameterValueSearchResultItem(parentNode, value, regex.Matches(value), searchable));
                }
            }

            return results;
        }
    }
}
