using System.Collections.ObjectModel;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// The search options kept with the application's properties between searches: the options of
    /// the pattern, which properties are looked in (in design mode, in run mode and in quick tools),
    /// the terms searched and replaced last, and whether the advanced options are shown.
    /// </summary>
    public interface ISearchApplicationProperties
    {
        bool SearchMatchCase { get; set; }

        bool SearchMatchWholeWord { get; set; }

        bool SearchUseWildcards { get; set; }

        bool SearchUseRegularExpressions { get; set; }

        bool SearchDesignModeAllProperties { get; set; }

        bool SearchDesignModeIdentifier { get; set; }

        bool SearchDesignModeUnits { get; set; }

        bool SearchRunModeAllProperties { get; set; }

        bool SearchRunModeIdentifier { get; set; }

        bool SearchRunModeUnits { get; set; }

        bool SearchHelp { get; set; }

        bool SearchParameterName { get; set; }

        bool SearchQuickToolParameterName { get; set; }

        bool SearchDescription { get; set; }

        bool SearchQuickToolDescription { get; set; }

        bool SearchParameterValue { get; set; }

        bool IsAdvancedSearchOptionsExpanded { get; set; }

        ObservableCollection<string> SearchTerms { get; set; }

        ObservableCollection<string> ReplaceTerms { get; set; }
    }
}
