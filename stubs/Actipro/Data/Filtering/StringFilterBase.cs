// Stand-in for ActiproSoftware.Windows.Data.Filtering.StringFilterBase (not served): a filter that
// keeps items whose text contains Value (case-insensitive); 009's Settings/TreeNodeFilter derives from it.
using System;

namespace ActiproSoftware.Windows.Data.Filtering
{
    public abstract class StringFilterBase
    {
        /// <summary>The text that items must contain; null or empty keeps every item.</summary>
        public string Value { get; set; }

        /// <summary>The result <see cref="Filter"/> gives for an item that passes.</summary>
        public DataFilterResult IncludedFilterResult { get; set; } = DataFilterResult.Included;

        public abstract DataFilterResult Filter(object item, object context);

        /// <summary>
        /// True when <paramref name="filterValue"/> is null or empty, or when <paramref name="text"/>
        /// contains it, ignoring case; a null text then never matches.
        /// </summary>
        protected bool FilterByString(string text, string filterValue)
        {
            if (string.IsNullOrEmpty(filterValue))
            {
                return true;
            }

            return text != null && text.IndexOf(filterValue, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
