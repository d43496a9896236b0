using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// One searchable property of a tool-graph node. It records the last matches, marks itself
    /// dirty when the owner changes it, and can highlight itself.
    /// </summary>
    public abstract class SearchableProperty : ISearchResultItem, IDisposable, INotifyPropertyChanged
    {
        #region Fields

        private readonly ISearchable _propertyOwner;
        private string _replacementError;

        #endregion

        #region Constructor

        public SearchableProperty(ISearchable propertyOwner, string propertyName, string imageResourceKey, ToolGraphNodeSearchInfo searchInfo, PropertyCategory category = PropertyCategory.Other)
        {
            _propertyOwner = propertyOwner;
            PropertyName = propertyName;
            NodeSearchInfo = searchInfo;
            ImageResourceKey = imageResourceKey;
            Category = category;

            // Subscribes to the owner, which keeps this object reachable until Dispose runs.
            _propertyOwner.PropertyChanged += PropertyOwnerPropertyChanged;
        }

        #endregion

        #region Destructor

        public void Dispose()
        {
            _propertyOwner.PropertyChanged -= PropertyOwnerPropertyChanged;
            // Clears the owner's highlight even if another property set it.
            _propertyOwner.HighlightedProperty = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the property name.
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Gets the Displayable property name.
        /// </summary>
        public string DisplayablePropertyName { get; private set; }

        /// <summary>
        /// Gets the image resource key.
        /// </summary>
        public string ImageResourceKey { get; }

        /// <summary>
        /// Gets the language neutral property category.
        /// </summary>
        public PropertyCategory Category { get; }

        /// <summary>
        /// Gets or sets the search context.
        /// </summary>
        public SearchContext SearchContext { get; set; }

        /// <summary>
        /// Gets or sets the search state service.
        /// </summary>
        public ISearchStateService SearchStateService { get; set; }

        /// <summary>
        /// Gets the node search info.
        /// </summary>
        public ToolGraphNodeSearchInfo NodeSearchInfo { get; }

        #endregion

        #region ISearchResultItem Members

        public object NavigationObject
        {
            get { return NodeSearchInfo; }
        }

        public string PageName
        {
            get { return NodeSearchInfo.PageName; }
        }

        public string ViewName
        {
            get { return NodeSearchInfo.ViewName; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        public bool IsDirty { get; private set; }

        /// <summary>
        /// Gets or sets the replacement error.
        /// </summary>
        /// <value>
        /// The replacement error.
        /// </value>
        public string ReplacementError
        {
            get { return _replacementError; }
            set
            {
                _replacementError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReplacementError"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance may not be visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance may not be visible; otherwise, <c>false</c>.
        /// </value>
        public bool MayNotBeVisible
        {
            get
            {
                // Outside design mode, anything under a switchable panel may be hidden. So may
                // anything under an offline editor button while disconnected. SearchStateService
                // must be set before this is read.
                if (!SearchStateService.OpenedInDesignMode &&
                    NodeSearchInfo.Parents.Any(parent => parent is SwitchablePanelViewDescriptor || parent is OfflineEditorButtonDescriptor && !SearchStateService.IsConnected))
                {
                    return true;
                }

                // Toggle buttons and parameter-sourced thresholds also count as possibly hidden.
                return this._propertyOwner is ToggleButtonDescriptor ||
                       this._propertyOwner is Threshold && ((Threshold)this._propertyOwner).Source == ValueSource.Parameter;
            }
        }

        /// <summary>
        /// Gets the matching text values.
        /// </summary>
        /// <value>
        /// The matching text values.
        /// </value>
        public MatchCollection MatchingTextValues { get; private set; }

        /// <summary>
        /// Gets the regex.
        /// </summary>
        /// <value>
        /// The regex.
        /// </value>
        public Regex Regex { get; private set; }

        #endregion

        #region Public Methods

        public abstract string FullText { get; }

        public abstract void ReplaceText(string replacementText);

        public bool Matches(SearchableProperty other)
        {
            // Same owner instance and same property name, compared with ordinal, case-sensitive
            // equality.
            return other._propertyOwner == _propertyOwner && other.PropertyName.Equals(PropertyName);
        }

        /// <summary>
        /// Highlight this property.
        /// </summary>
        public void Highlight()
        {
            // Highlights on the searched node, which may differ from the owner the property
            // subscribed to.
            var searchable = NodeSearchInfo.NodeToBeSearched as ISearchable;
            if (searchable != null)
            {
                searchable.HighlightedProperty = this;
            }
        }

        /// <summary>
        /// Clears the highlight.
        /// </summary>
        public void ClearHighlight()
        {
            var searchable = NodeSearchInfo.NodeToBeSearched as ISearchable;
            if (searchable != null)
            {
                searchable.HighlightedProperty = null;
            }
        }

        /// <summary>
        /// Determines whether the specified regex is match.
        /// </summary>
        /// <param name="regex">The regex.</param>
        /// <returns><c>true</c> if one or more matches are found; otherwise <c>false</c></returns>
        public bool IsMatch(Regex regex, PropertyCategory[] categories, Func<object, string, string> getDisplayablePropertyName)
        {
            // MatchingTextValues and Regex are updated only when the category is searched. A
            // failed match still replaces the earlier matches.
            if (FullText != null && categories.Contains(Category))
            {
                MatchingTextValues = regex.Matches(FullText);
                Regex = regex;
                if (MatchingTextValues.Count > 0)
                {
                    // The displayable name is set only on a match, so after a miss it keeps its
                    // previous value.
                    DisplayablePropertyName = getDisplayablePropertyName(NodeSearchInfo.NodeToBeSearched, PropertyName);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Provides an opportunity for value wrappers that are also search results to add value search results.
        /// The others categories should does nothing.
        /// </summary>
        /// <param name="regex">The regular Expression.</param>
        /// <param name="parameterDocument">The parameter document.</param>
        /// <param name="searchResults">The search results list.</param>
        public void AddParameterValueSearchResults(Regex regex, ISearchableParameterDocument parameterDocument, List<ISearchResultItem> searchResults)
        {
            // Value results hang off the parameter name property, so each parameter's values are
            // added once, not once per property.
            if (Category == PropertyCategory.ParameterName)
            {
                if (NodeSearchInfo.NodeToBeSearched is IParameterAssociate parameterWrapper)
                {
                    foreach (var value in parameterDocument.SearchValue(regex, parameterWrapper.ParameterName))
                    {
                        searchResults.Add(new ValueSearchResultItem(NodeSearchInfo, value, ImageResourceKey));
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Relay message that a property changed is dirty.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void PropertyOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to this property marks it dirty. Dirty is never reset, so a changed
            // property stays stale.
            if (e.PropertyName.Equals(PropertyName))
            {
                IsDirty = true;
                _propertyOwner.HighlightedProperty = null;
            }
        }

        #endregion

        #region ValueSearchResultItem Class

        /// <summary>
        /// Search Results for Parameter Value types.
        /// </summary>
        private class ValueSearchResultItem : ISearchResultItem
        {
            /// <summary>
            /// Value result inside the view graph. Navigation goes to the node's search info, and
            /// replacement does nothing.
            /// </summary>
            private readonly ToolGraphNodeSearchInfo _searchInfo;

            /// <summary>
            /// Initializes a new instance of the <see cref="ValueSearchResultItem"/> class.
            /// </summary>
            /// <param name="searchInfo">The source.</param>
            /// <param name="valueName">Name of the value.</param>
            /// <param name="imageResourceKey">The image resource key.</param>
            public ValueSearchResultItem(ToolGraphNodeSearchInfo searchInfo, string valueName, string imageResourceKey)

            {
                FullText = valueName;
                ImageResourceKey = imageResourceKey;
                _searchInfo = searchInfo;
            }

            /// <summary>
            /// Gets the text that was found in a search.
            /// </summary>
            public string FullText { get; }

            /// <summary>
            /// Gets the text that identifies the property item being located.
            /// </summary>
            public string DisplayablePropertyName => "Parameter Value";

            /// <summary>
            /// Gets the image resource key.
            /// </summary>
            public string ImageResourceKey { get; }

            public object NavigationObject => _searchInfo;

            public string PageName => _searchInfo.Page?.Name.ToString();
            
            public string ViewName => _searchInfo.View?.Name.ToString();

            public string ReplacementError { get; set; }

            public bool MayNotBeVisible => false;

            public SearchContext SearchContext { get; set; }

            public void ReplaceText(string replacementText)
            {
            }
        }

        #endregion

        #region PropertyCategory Enum
        /// <summary>
        /// Languaged neutral keywords that identify a property.
        /// </summary>
        public enum PropertyCategory
        {
            Identifier, 
            Units,
            ParameterName,
            ParameterValue,
            Help,
            Description,
            Other,
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
