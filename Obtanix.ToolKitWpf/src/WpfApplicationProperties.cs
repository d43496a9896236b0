/*
 * Exposes the WPF toolkit's user preferences as typed properties over the string-keyed store owned
 * by ApplicationProperties.Singleton, and every read and write goes through the private
 * GetProperty, SetProperty and RemoveProperty wrappers near the end. Many getters convert older
 * stored shapes as they read them: enum and bool names kept as text, culture names, "width,height"
 * size strings, StringCollection MRU lists and a few legacy keys. Most of those write the
 * converted value back, so later reads take the direct path. Network settings are stored under
 * each network's own name, and a CAN network with nothing stored can borrow the configuration of
 * the last-used CAN network. A single instance is created lazily, and Load and Save pass the whole
 * store to ApplicationProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;

using static Obtanix.Can.CanNetwork;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.ToolKit;
using static Obtanix.ToolKit.ApplicationProperties;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using static Obtanix.ToolKit.Tool.Plot;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.Export;
using Obtanix.ToolKitCore.Settings;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.Utility;

namespace Obtanix.ToolKitWpf
{
    /// <summary>
    /// Implements both INetworkPropertiesStore and ISearchApplicationProperties over one store, so
    /// network and search preferences are saved and loaded together with every other setting here.
    /// </summary>
    public class WpfApplicationProperties : INetworkPropertiesStore, ISearchApplicationProperties
    {
        #region Statics

        /// <summary>
        /// Public key names for saved window placements, kept as shared constants so every caller
        /// spells the key the same way.
        /// </summary>
        public static readonly string ToolHelpWindowPosition = "ToolHelpWindowPosition";
        public static readonly string PropertiesWindowPosition = "PropertiesWindowPosition";
        public static readonly string ToolboxWindowPosition = "ToolboxWindowPosition";
        public static readonly string ParameterExplorerWindowPosition = "ParameterExplorerWindowPosition";
        public static readonly string MainWindowPosition = "MainWindowPosition";
        public static readonly string CommunicationsWindowPosition = "CommunicationsWindowPosition";
        public static readonly string ToolPropertiesWindowPosition = "ToolPropertiesWindowPosition";
        public static readonly string GenericSettingsWindowPosition = "GenericSettingsWindowPosition";
        public static readonly string DesignedSettingsWindowPosition = "DesignedSettingsWindowPosition";
        public static readonly string ApplicationLoadWindowPosition = "ApplicationLoadWindowPosition";
        public static readonly string SettingsLoadWindowPosition = "SettingsLoadWindowPosition";
        public static readonly string SettingsComparisonWindowPosition = "SettingsComparisonWindowPosition";
        public static readonly string PartialSettingsWindowPosition = "PartialSettingsWindowPosition";
        public static readonly string DataLogPropertiesWindowPosition = "DataLogPropertiesWindowPosition";
        public static readonly string ExpressionBuilderWindowPosition = "ExpressionBuilderWindowPosition";
        public static readonly string SearchWindowPosition = "SearchWindowPosition";
        public static readonly string AnimationEditorWindowPosition = "AnimationEditorWindowPosition";
        public static readonly string TrendOnTheFlyWindowPosition = "TrendOnTheFlyWindowPosition";
        public static readonly string DataLogWindowPosition = "DataLogWindowPosition";

        /// <summary>
        /// Keys for the last folder used for each file kind. These readable strings, spaces
        /// included, are the real store keys, and the matching *FileDirectory properties read them
        /// through GetFilePath.
        /// </summary>
        public static readonly string ToolDocumentFilePath = "Tool files";
        public static readonly string SettingsFilePath = "Settings files";
        public static readonly string ApplicationFilePath = "Device Application files";
        public static readonly string ObjectFilePath = "Application Object files";
        public static readonly string SidSpecFilePath = "Sid Specification files";
        public static readonly string ImageFilePath = "Image files";
        public static readonly string GapFilePath = "GAP files";

        /// <summary>
        /// Besides being minimums, these values are the defaults the matching panel width
        /// properties return when nothing is stored, so a fresh profile opens each panel at 180.
        /// </summary>
        public static readonly double NavigationHistoryPanelMinimumWidth = 180;
        public static readonly double SidePanelParameterTreeViewPanelMinimumWidth = 180;
        public static readonly double SidePanelPagesViewPanelMinimumWidth = 180;
        public static readonly double SidePanelPropertiesViewPanelMinimumWidth = 180;

        /// <summary>
        /// Keys for the MRU length limits. The matching properties fall back to 4 for tools and 10
        /// for settings and data logs.
        /// </summary>
        public static readonly string ToolMruCountPropertyName = "ToolMruCount";
        public static readonly string SettingsMruCountPropertyName = "SettingsMruCount";
        public static readonly string DataLogMruCountPropertyName = "DataLogMruCount";

        public static readonly string IsTrendingToolBarMinimizedName = "IsTrendingToolBarMinimized";
        public static readonly string IsRibbonMinimizedName = "IsRibbonMinimized";


        public static readonly string UseDefaultPortName = "UseDefaultPort";

        /// <summary>
        /// One key per search toggle exposed through ISearchApplicationProperties. SearchTermsName
        /// and ReplaceTermsName hold history lists rather than flags.
        /// </summary>
        public static readonly string SearchDesignModeAllPropertiesName = "SearchDesignModeAllProperties";
        public static readonly string SearchDesignModeIdentifierName = "SearchDesignModeIdentifier";
        public static readonly string SearchHelpName = "SearchHelp";
        public static readonly string SearchParameterNameName = "SearchParameterName";
        public static readonly string SearchQuickToolParameterNameName = "SearchQuickToolParameterName";
        public static readonly string SearchDescriptionName = "SearchDescription";
        public static readonly string SearchQuickToolDescriptionName = "SearchQuickToolDescription";
        public static readonly string SearchParameterValueName = "SearchParameterValue";
        public static readonly string SearchDesignModeUnitsName = "SearchDesignModeUnits";
        public static readonly string SearchRunModeAllPropertiesName = "SearchRunModeAllProperties";
        public static readonly string SearchRunModeIdentifierName = "SearchRunModeIdentifier";
        public static readonly string SearchRunModeUnitsName = "SearchRunModeUnits";
        public static readonly string SearchMatchCaseName = "SearchMatchCase";
        public static readonly string SearchMatchWholeWordName = "SearchMatchWholeWord";
        public static readonly string SearchUseWildcardsName = "SearchUseWildcards";
        public static readonly string SearchUseRegularExpressionsName = "SearchUseRegularExpressions";
        public static readonly string SearchRunModeLookInName = "SearchRunModeLookIn";
        public static readonly string SearchDesignModeLookInName = "SearchDesignModeLookIn";
        public static readonly string SearchTermsName = "SearchTerms";
        public static readonly string ReplaceTermsName = "ReplaceTerms";

        public static readonly string IsAdvancedSearchOptionsExpandedName = "IsAdvancedSearchOptionsExpanded";

        /// <summary>
        /// DefaultPlotScalePositionName maps to the key "DefaultPlotScale", so here the stored key
        /// and the property name differ.
        /// </summary>
        public static readonly string AnalogPlotLinearInterpolationOnByDefaultName = "AnalogPlotLinearInterpolationOnByDefault";
        public static readonly string ShowPlotSamplesByDefaultName = "ShowPlotSamplesByDefault";
        public static readonly string DefaultPlotScalePositionName = "DefaultPlotScale";
        public static readonly string DefaultNumberFormatName = "DefaultNumberFormat";

        public static readonly string DataLogPropertiesUseTreeViewForPlotSelectionName = "DataLogPropertiesUseTreeViewForPlotSelection";

        public static readonly string DataLogPlotPropertiesSplitterPosition = "DataLogPlotPropertiesSplitterPosition";
        public static readonly string TrendChartPlotPropertiesSplitterPercentagePosition = "TrendChartPlotPropertiesSplitterPercentagePosition";
        public static readonly string DefaultDataLogFileOpenActionName = "DefaultDataLogFileOpenAction";

        /// <summary>
        /// Keys for configuration objects. Each matching getter writes back a stored value and
        /// otherwise returns a freshly built default.
        /// </summary>
        public static readonly string DefaultTrendChartPlotLegendConfigurationName = "DefaultTrendChartPlotLegendConfiguration";
        public static readonly string DefaultDataLogPlotLegendConfigurationName = "DefaultDataLogPlotLegendConfiguration";
        public static readonly string DefaultDataGridColumnsConfigurationName = "DefaultDataGridColumnsConfiguration";
        public static readonly string DefaultGenericSettingsEditorDataGridColumnsConfigurationName = "DefaultGenericSettingsEditorDataGridColumnsConfiguration";

        public static readonly string DefaultSettingsColumnsConfigurationName = "DefaultSettingsColumnsConfiguration";

        public static readonly string ShowSettingsWarningWhenLoadingToADeviceName = "ShowSettingsWarningWhenLoadingToADevice";
        public static readonly string DefaultLoadSettingsMessageName = "DefaultLoadSettingsMessage";

        public static readonly string OpenSettingsFileAfterClosingSaveSettingsWizardName = "OpenSettingsFileAfterClosingSaveSettingsWizard";
        public static readonly string PromptUserWhenCreatingSettingsAndAllowPartialIsUndefinedName = "PromptUserWhenCreatingSettingsAndAllowPartialIsUndefined";

        public event Action NetworkPropertiesChanged;

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs this factory once, even if
        /// several threads read Singleton at the same time.
        /// </summary>
        private static readonly Lazy<WpfApplicationProperties> LazySingleton = new Lazy<WpfApplicationProperties>(() =>
        {
            return new WpfApplicationProperties();
        });

        #endregion

        /// <summary>
        /// Private, so the instance created by LazySingleton is the only one.
        /// </summary>
        private WpfApplicationProperties()
        {

        }

        /// <summary>
        /// The first read builds the instance, and every caller then shares it.
        /// </summary>
        public static WpfApplicationProperties Singleton
        {
            get { return LazySingleton.Value; }
        }

        public string LastUsedNetworkName
        {
            get
            {
                //need this for backward ward compatibility, but not perfect because if the user loads
                //11.51 then loads 11.52 first the com port will get lost when reloading the config
                object oldStyleComPort = GetProperty("DefaultComPort") as string;
                // A string under the legacy key is moved: it is copied into LastUsedNetworkName
                // through the setter, then the legacy key is set to null so later reads skip this
                // branch. A non-string legacy value fails the as cast and is left where it is.
                if (oldStyleComPort != null)
                {
                    LastUsedNetworkName = (string)oldStyleComPort;
                    SetProperty("DefaultComPort", null);
                }
                // Gives empty string as the default for a fresh profile. If something other than a
                // string is stored, the as cast returns null instead of throwing.
                return GetProperty("LastUsedNetworkName", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedNetworkName", value);
            }
        }

        /// <summary>
        /// Kept apart from LastUsedNetworkName. GetLastUsedCanNetworkProperties uses this name to
        /// choose which stored CAN configuration to borrow.
        /// </summary>
        public string LastUsedCanNetworkName
        {
            get
            {
                return GetProperty("LastUsedCanNetworkName", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedCanNetworkName", value);
            }
        }

        /// <summary>
        /// The defaults differ by mode: design mode looks in all properties, while run mode (below)
        /// looks in identifiers only. GetEnumProperty turns a stored enum name string into the enum
        /// value.
        /// </summary>
        public SearchScopeEnum SearchDesignModeLookIn
        {
            get
            {
                return GetEnumProperty<SearchScopeEnum>(SearchDesignModeLookInName, SearchScopeEnum.AllProperties);
            }
            set
            {
                SetProperty(SearchDesignModeLookInName, value);
            }
        }

        public SearchScopeEnum SearchRunModeLookIn
        {
            get
            {
                return GetEnumProperty<SearchScopeEnum>(SearchRunModeLookInName, SearchScopeEnum.Identifier);
            }
            set
            {
                SetProperty(SearchRunModeLookInName, value);
            }
        }

        /// <summary>
        /// Every search flag uses the same pattern: GetBooleanProperty turns a stored
        /// "True"/"False" string into a bool and otherwise uses the default given here. Only
        /// wildcards and the two AllProperties flags default to true.
        /// </summary>
        public bool SearchUseRegularExpressions
        {
            get
            {
                return GetBooleanProperty(SearchUseRegularExpressionsName, false);
            }
            set
            {
                SetProperty(SearchUseRegularExpressionsName, value);
            }
        }

        /// <summary>
        /// Defaults to true, so a fresh profile searches with wildcards on and regular expressions
        /// off.
        /// </summary>
        public bool SearchUseWildcards
        {
            get
            {
                return GetBooleanProperty(SearchUseWildcardsName, true);
            }
            set
            {
                SetProperty(SearchUseWildcardsName, value);
            }
        }

        public bool SearchMatchWholeWord
        {
            get
            {
                return GetBooleanProperty(SearchMatchWholeWordName, false);
            }
            set
            {
                SetProperty(SearchMatchWholeWordName, value);
            }
        }

        public bool SearchMatchCase
        {
            get
            {
                return GetBooleanProperty(SearchMatchCaseName, false);
            }
            set
            {
                SetProperty(SearchMatchCaseName, value);
            }
        }

        public bool SearchDesignModeUnits
        {
            get
            {
                return GetBooleanProperty(SearchDesignModeUnitsName, false);
            }
            set
            {
                SetProperty(SearchDesignModeUnitsName, value);
            }
        }

        public bool SearchHelp
        {
            get
            {
                return GetBooleanProperty(SearchHelpName, false);
            }
            set
            {
                SetProperty(SearchHelpName, value);
            }
        }

        public bool SearchParameterName
        {
            get
            {
                return GetBooleanProperty(SearchParameterNameName, false);
            }
            set
            {
                SetProperty(SearchParameterNameName, value);
            }
        }

        public bool SearchQuickToolParameterName
        {
            get
            {
                return GetBooleanProperty(SearchQuickToolParameterNameName, false);
            }
            set
            {
                SetProperty(SearchQuickToolParameterNameName, value);
            }
        }

        public bool SearchDescription
        {
            get
            {
                return GetBooleanProperty(SearchDescriptionName, false);
            }
            set
            {
                SetProperty(SearchDescriptionName, value);
            }
        }

        public bool SearchQuickToolDescription
        {
            get
            {
                return GetBooleanProperty(SearchQuickToolDescriptionName, false);
            }
            set
            {
                SetProperty(SearchQuickToolDescriptionName, value);
            }
        }

        public bool SearchParameterValue
        {
            get
            {
                return GetBooleanProperty(SearchParameterValueName, false);
            }
            set
            {
                SetProperty(SearchParameterValueName, value);
            }
        }

        public bool SearchDesignModeIdentifier
        {
            get
            {
                return GetBooleanProperty(SearchDesignModeIdentifierName, false);
            }
            set
            {
                SetProperty(SearchDesignModeIdentifierName, value);
            }
        }

        /// <summary>
        /// Defaults to true, like SearchRunModeAllProperties. The identifier and units flags of
        /// both modes default to false.
        /// </summary>
        public bool SearchDesignModeAllProperties
        {
            get
            {
                return GetBooleanProperty(SearchDesignModeAllPropertiesName, true);
            }
            set
            {
                SetProperty(SearchDesignModeAllPropertiesName, value);
            }
        }

        public bool SearchRunModeUnits
        {
            get
            {
                return GetBooleanProperty(SearchRunModeUnitsName, false);
            }
            set
            {
                SetProperty(SearchRunModeUnitsName, value);
            }
        }

        public bool SearchRunModeIdentifier
        {
            get
            {
                return GetBooleanProperty(SearchRunModeIdentifierName, false);
            }
            set
            {
                SetProperty(SearchRunModeIdentifierName, value);
            }
        }

        public bool SearchRunModeAllProperties
        {
            get
            {
                return GetBooleanProperty(SearchRunModeAllPropertiesName, true);
            }
            set
            {
                SetProperty(SearchRunModeAllPropertiesName, value);
            }
        }

        public bool IsAdvancedSearchOptionsExpanded
        {
            get
            {
                return GetBooleanProperty(IsAdvancedSearchOptionsExpandedName, false);
            }
            set
            {
                SetProperty(IsAdvancedSearchOptionsExpandedName, value);
            }
        }

        /// <summary>
        /// Defaults to true, so plot selection uses the tree view until the user turns it off.
        /// </summary>
        public bool DataLogPropertiesUseTreeViewForPlotSelection
        {
            get
            {
                return GetBooleanProperty(DataLogPropertiesUseTreeViewForPlotSelectionName, true);
            }
            set
            {
                SetProperty(DataLogPropertiesUseTreeViewForPlotSelectionName, value);
            }
        }

        public ObservableCollection<string> SearchTerms
        {
            // Returns the stored history list. If the key is empty, it first creates an empty list
            // and stores it.
            get 
            {
                var searchTerms = GetProperty(SearchTermsName);
                // A stored value must be an ObservableCollection<string>; the direct cast throws
                // for any other type.
                if (searchTerms != null)
                {
                    return (ObservableCollection<string>)searchTerms;
                }

                // Stores a new empty list through the setter, then reads the property again, so
                // the caller receives whatever the store now holds under SearchTermsName.
                SearchTerms = new ObservableCollection<string>();

                return SearchTerms;
            }
            set
            {
                SetProperty(SearchTermsName, value);
            }
        }

        /// <summary>
        /// Same create-on-first-read pattern as SearchTerms, under ReplaceTermsName.
        /// </summary>
        public ObservableCollection<string> ReplaceTerms
        {
            get
            {
                var replaceTerms = GetProperty(ReplaceTermsName);
                if (replaceTerms != null)
                {
                    return (ObservableCollection<string>)replaceTerms;
                }

                // Stored through the setter first, so the recursive read below finds a non-null
                // value and returns at the first check.
                ReplaceTerms = new ObservableCollection<string>();
                
                return ReplaceTerms;
            }
            set
            {
                SetProperty(ReplaceTermsName, value);
            }
        }

        public bool UseDefaultPort
        {
            get
            {
                return GetBooleanProperty(UseDefaultPortName, false);
            }
            set
            {
                SetProperty(UseDefaultPortName, value);
            }
        }

        /// <summary>
        /// Defaults to true, so analog plots use linear interpolation unless turned off. Sample
        /// markers (below) default to off.
        /// </summary>
        public bool AnalogPlotLinearInterpolationOnByDefault
        {
            get
            {
                return GetBooleanProperty(AnalogPlotLinearInterpolationOnByDefaultName, true);
            }
            set
            {
                SetProperty(AnalogPlotLinearInterpolationOnByDefaultName, value);
            }
        }

        public bool ShowPlotSamplesByDefault
        {
            get
            {
                return GetBooleanProperty(ShowPlotSamplesByDefaultName, false);
            }
            set
            {
                SetProperty(ShowPlotSamplesByDefaultName, value);
            }
        }

        /// <summary>
        /// Stored under "DefaultPlotScale". Returns Left when nothing is stored; a stored enum name
        /// string is parsed and written back.
        /// </summary>
        public VerticalAxisPosition DefaultPlotScalePosition
        {
            get
            {
                return GetEnumProperty<VerticalAxisPosition>(DefaultPlotScalePositionName, VerticalAxisPosition.Left);
            }
            set
            {
                SetProperty(DefaultPlotScalePositionName, value);
            }
        }

        /// <summary>
        /// Returns Prompt when nothing is stored. A stored name such as "Prompt" is parsed into the
        /// enum and written back in enum form.
        /// </summary>
        public DataLogFileOpenAction DefaultDataLogFileOpenAction
        {
            get
            {
                return GetEnumProperty(DefaultDataLogFileOpenActionName, DataLogFileOpenAction.Prompt);
            }
            set { SetProperty(DefaultDataLogFileOpenActionName, value); }
        }

        public PlotLegendConfiguration DefaultTrendChartPlotLegendConfiguration
        {
            get
            {
                // The cast needs the stored object to be a PlotLegendConfiguration or null.
                var settings = (PlotLegendConfiguration)GetProperty(DefaultTrendChartPlotLegendConfigurationName);
                // A stored value is written back unchanged before the final read, which then
                // returns it.
                if (settings != null)
                {
                    SetProperty(DefaultTrendChartPlotLegendConfigurationName, settings);
                }
                // The trend-chart default is built by GetDefaultTrendChartConfiguration on every
                // call, even when a stored value exists and is returned.
                return (PlotLegendConfiguration)GetProperty(DefaultTrendChartPlotLegendConfigurationName, PlotLegendConfiguration.GetDefaultTrendChartConfiguration());
            }
            set { SetProperty(DefaultTrendChartPlotLegendConfigurationName, value); }
        }

        /// <summary>
        /// Same write-back-then-read pattern as the trend-chart legend, falling back to
        /// GetDefaultDataLogConfiguration.
        /// </summary>
        public PlotLegendConfiguration DefaultDataLogPlotLegendConfiguration
        {
            get
            {
                var settings = (PlotLegendConfiguration)GetProperty(DefaultDataLogPlotLegendConfigurationName);
                if (settings != null)
                {
                    SetProperty(DefaultDataLogPlotLegendConfigurationName, settings);
                }
                return (PlotLegendConfiguration)GetProperty(DefaultDataLogPlotLegendConfigurationName, PlotLegendConfiguration.GetDefaultDataLogConfiguration());
            }
            set { SetProperty(DefaultDataLogPlotLegendConfigurationName, value); }
        }

        /// <summary>
        /// Same pattern, with GetDefaultDataLogColumnsConfiguration as the fallback, built on each
        /// read.
        /// </summary>
        public DataGridColumnsConfiguration DefaultDataGridColumnsConfiguration
        {
            get
            {
                var settings = (DataGridColumnsConfiguration)GetProperty(DefaultDataGridColumnsConfigurationName);
                if (settings != null)
                {
                    SetProperty(DefaultDataGridColumnsConfigurationName, settings);
                }
                return (DataGridColumnsConfiguration)GetProperty(DefaultDataGridColumnsConfigurationName, DataGridColumnsConfiguration.GetDefaultDataLogColumnsConfiguration());
            }
            set { SetProperty(DefaultDataGridColumnsConfigurationName, value); }
        }

        /// <summary>
        /// Same pattern. When nothing is stored it returns a new configuration with
        /// DescriptionVisible set to false, built on every call.
        /// </summary>
        public DataGridColumnsConfiguration DefaultGenerciSettingsEditorDataGridColumnsConfiguration
        {
            get
            {
                var settings = (DataGridColumnsConfiguration)GetProperty(DefaultGenericSettingsEditorDataGridColumnsConfigurationName);
                if (settings != null)
                {
                    SetProperty(DefaultGenericSettingsEditorDataGridColumnsConfigurationName, settings);
                }
                return (DataGridColumnsConfiguration)GetProperty(DefaultGenericSettingsEditorDataGridColumnsConfigurationName, new DataGridColumnsConfiguration { DescriptionVisible = false });
            }
            set { SetProperty(DefaultGenericSettingsEditorDataGridColumnsConfigurationName, value); }
        }

        /// <summary>
        /// Same pattern, with SettingsColumnsConfiguration.GetDefaultConfiguration as the fallback.
        /// </summary>
        public SettingsColumnsConfiguration DefaultSettingsColumnsConfiguration
        {
            get
            {
                var settings = (SettingsColumnsConfiguration)GetProperty(DefaultSettingsColumnsConfigurationName);
                if (settings != null)
                {
                    SetProperty(DefaultSettingsColumnsConfigurationName, settings);
                }
                return (SettingsColumnsConfiguration)GetProperty(DefaultSettingsColumnsConfigurationName, SettingsColumnsConfiguration.GetDefaultConfiguration());
            }
            set { SetProperty(DefaultSettingsColumnsConfigurationName, value); }
        }

        public NumberFormat DecimalPrecision
        {
            get
            {
                // NumberFormat.Auto is the default. The result is cast straight to NumberFormat,
                // so the "DecimalPrecision" key has to hold one.
                return (NumberFormat)GetProperty("DecimalPrecision", NumberFormat.Auto);
            }
            set
            {
                SetProperty("DecimalPrecision", value);
            }
        }

        public NumberFormat DefaultNumberFormat
        {
            get
            {
                // While the legacy "DefaultPlotNumberFormat" key holds anything, that entry takes
                // priority over DefaultNumberFormatName.
                var oldNumberFormat = GetProperty("DefaultPlotNumberFormat");
                if (oldNumberFormat != null)
                {
                    return (NumberFormat)oldNumberFormat;
                }
                // The fallback is a Standard NumberFormat built with the argument 5, made fresh on
                // each read.
                return (NumberFormat)GetProperty(DefaultNumberFormatName, new NumberFormat(NumberFormat.NumberFormats.Standard, 5));
            }
            set
            {
                // The legacy key is removed first so the new value takes effect; otherwise the
                // getter would go on returning the legacy entry.
                RemoveProperty("DefaultPlotNumberFormat");
                SetProperty(DefaultNumberFormatName, value);
            }
        }

        public System.Drawing.Size WorkingAreaSize
        {
            get
            {
                // Size.Empty is the default for a missing key.
                var size = GetProperty("WorkingAreaSize", System.Drawing.Size.Empty);
                try
                {
                    // Unboxing works only when a System.Drawing.Size is stored. A string or null
                    // throws here, and execution moves to the catch below.
                    return (System.Drawing.Size)size;
                }
                catch (Exception)
                {
                    //Backwards compatiblity with old string formatting for Size
                    string str = size as string;
                    if (str != null)
                    {
                        // Example: "800, 600" splits into "800" and " 600", both are trimmed and
                        // parsed, and the result is Size(800, 600). Text such as "800" or "a,b"
                        // fails the check.
                        string[] values = str.Split(',');
                        int width = 0, height = 0;
                        if (values.Length == 2
                            && int.TryParse(values[0].Trim(), out width) && int.TryParse(values[1].Trim(), out height))
                        {
                            return new System.Drawing.Size(width, height);
                        }
                    }
                }

                // Reached when the text does not parse or the stored value is neither a Size nor a
                // string. This value is returned without being stored.
                return System.Drawing.Size.Empty;
            }
            set
            {
                SetProperty("WorkingAreaSize", value);
            }
        }

        public string LastUsedAppFile
        {
            get
            {
                // Empty string on a fresh profile. The as cast gives null when a non-string value
                // is stored.
                return GetProperty("LastUsedAppFile", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedAppFile", value);
            }
        }

        public string LastUsedXcpSecurityDll
        {
            get
            {
                return GetProperty("LastUsedXcpSecurityDll", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedXcpSecurityDll", value);
            }
        }

        public ObservableCollection<string> ToolMRUList
        {
            get
            {
                // Returns an ObservableCollection<string> as stored. Anything else, null included,
                // is converted and the converted list is stored.
                object toolMruList = GetProperty("ToolMruList");

                if (toolMruList is ObservableCollection<string>)
                {
                    return (ObservableCollection<string>)toolMruList;
                }

                // The IEnumerable cast lets null through. A non-null value that is not enumerable
                // throws here.
                var observableMruList = ConvertMruList((IEnumerable)toolMruList);
                // Storing the converted list through the setter means the next read takes the
                // first branch.
                ToolMRUList = observableMruList;
                return observableMruList;
            }
            set
            {
                SetProperty("ToolMruList", value);
            }
        }

        public ObservableCollection<string> SettingsMRUList
        {
            get
            {
                object settingsMruList = GetProperty("SettingsMruList");

                if (settingsMruList is ObservableCollection<string>)
                {
                    return (ObservableCollection<string>)settingsMruList;
                }

                // Same conversion as ToolMRUList: a stored StringCollection is copied into an
                // ObservableCollection<string>, which is stored in its place.
                var observableMruList = ConvertMruList((IEnumerable)settingsMruList);
                SettingsMRUList = observableMruList;
                return observableMruList;
            }
            set
            {
                SetProperty("SettingsMruList", value);
            }
        }

        public ObservableCollection<string> DataLogMRUList
        {
            get
            {
                object dataLogMruList = GetProperty("DataLogMruList");

                // Unlike the tool and settings lists, there is no StringCollection conversion
                // here: any non-null value is cast straight to ObservableCollection<string>.
                if (dataLogMruList != null)
                {
                    return (ObservableCollection<string>)dataLogMruList;
                }

                var observableMruList = new ObservableCollection<string>();
                DataLogMRUList = observableMruList;
                return observableMruList;
            }
            set
            {
                SetProperty("DataLogMruList", value);
            }
        }

        /// <summary>
        /// Copies a StringCollection's entries in order, nulls included. Null or any other input
        /// gives an empty list.
        /// </summary>
        private ObservableCollection<string> ConvertMruList(IEnumerable mruList)
        {
            ObservableCollection<string> observableMruList = new ObservableCollection<string>();

            if (mruList is StringCollection)
            {
                foreach (var item in (StringCollection)mruList)
                {
                    observableMruList.Add(item);
                }
            }

            return observableMruList;
        }

        /// <summary>
        /// Turns a stored value into int? with Convert.ToInt32, so numbers and numeric strings of
        /// any type are accepted.
        /// </summary>
        private int? GetIntPropertyValue(string propertyName, object defaultValue)
        {
            try
            {
                var intValue = GetProperty(propertyName, defaultValue);
                // Examples: stored "12" gives 12, stored 12.5 gives 12 because Convert.ToInt32
                // rounds halves to even, and null gives null.
                return intValue == null ? default(int?) : Convert.ToInt32(intValue);
            }
            catch
            {
                // Any conversion failure, such as "abc" or an out-of-range value, returns the
                // default: 4 for ToolMruCount, or null where the caller passes null.
                return defaultValue as int?;
            }
        }

        public int? ToolMruCount
        {
            // Falls back to 4 when nothing usable is stored. The setter accepts null and stores it
            // as given.
            get { return GetIntPropertyValue(ToolMruCountPropertyName, 4); }
            set { SetProperty(ToolMruCountPropertyName, value); }
        }

        public int? SettingsMruCount
        {
            get { return GetIntPropertyValue(SettingsMruCountPropertyName, 10); }
            set { SetProperty(SettingsMruCountPropertyName, value); }
        }

        public int? DataLogMruCount
        {
            get { return GetIntPropertyValue(DataLogMruCountPropertyName, 10); }
            set { SetProperty(DataLogMruCountPropertyName, value); }
        }

        /// <summary>
        /// Stored under "LastUsedSettingsPreservationOption" rather than the property name.
        /// Defaults to PreserveAll.
        /// </summary>
        public SettingsPreservationOption PreserveDeviceSettings
        {
            get
            {
                return GetEnumProperty("LastUsedSettingsPreservationOption", SettingsPreservationOption.PreserveAll);
            }
            set
            {
                SetProperty("LastUsedSettingsPreservationOption", value);
            }
        }

        /// <summary>
        /// Same string pattern as LastUsedAppFile: empty by default, null for a non-string value.
        /// </summary>
        public string LastUsedObjectFile
        {
            get
            {
                return GetProperty("LastUsedObjectFile", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedObjectFile", value);
            }
        }

        public string LastUsedSidProjFile
        {
            get
            {
                return GetProperty("LastUsedSidProjFile", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedSidProjFile", value);
            }
        }

        /// <summary>
        /// Stored under "LastUsedSidSourceOption". Defaults to Legacy, and a stored name string is
        /// parsed and written back.
        /// </summary>
        public SidSourceOption LastUsedSidBuilderSource
        {
            get
            {
                return GetEnumProperty("LastUsedSidSourceOption", SidSourceOption.Legacy);
            }
            set
            {
                SetProperty("LastUsedSidSourceOption", value);
            }
        }

        public StringDictionary LastUsedTcpNames
        {
            get
            {
                // A new empty StringDictionary is passed as the default on every read. A stored
                // value must be a StringDictionary or null for the cast.
                return (StringDictionary)GetProperty("LastUsedTcpNames", new StringDictionary());
            }
            set
            {
                SetProperty("LastUsedTcpNames", value);
            }
        }

        public StringCollection LastConnectedTcpNames
        {
            get
            {
                // Same pattern as LastUsedTcpNames, with a fresh empty StringCollection as the
                // default.
                return (StringCollection)GetProperty("LastConnectedTcpNames", new StringCollection());
            }
            set
            {
                SetProperty("LastConnectedTcpNames", value);
            }
        }

        /// <summary>
        /// Splitter distances have no default: null means nothing saved, and GetIntPropertyValue
        /// also returns null when a stored value cannot be converted.
        /// </summary>
        public int? CommWindowSplitterDistance
        {
            get
            {
                return GetIntPropertyValue("CommWindowSplitterDistance", null);
            }
            set
            {
                SetProperty("CommWindowSplitterDistance", value);
            }
        }

        public int? NetworkSelectionPanelSplitterDistanceVertical
        {
            get
            {
                return GetIntPropertyValue("NetworkSelectionPanelSplitterDistanceVertical", null);
            }
            set
            {
                SetProperty("NetworkSelectionPanelSplitterDistanceVertical", value);
            }
        }

        public int? NetworkSelectionPanelSplitterDistanceHorizontal
        {
            get
            {
                return GetIntPropertyValue("NetworkSelectionPanelSplitterDistanceHorizontal", null);
            }
            set
            {
                SetProperty("NetworkSelectionPanelSplitterDistanceHorizontal", value);
            }
        }

        public string[] NetworkSelectionPanelsSize
        {
            get
            {
                // Null when nothing is stored or when the stored value is not a string[].
                return GetProperty("NetworkSelectionPanelsSize", null) as string[];
            }
            set
            {
                SetProperty("NetworkSelectionPanelsSize", value);
            }
        }

        public int? ToolPropertiesWindowSplitter1Distance
        {
            get
            {
                return GetIntPropertyValue("ToolPropertiesWindowSplitter1Distance", null);
            }
            set
            {
                SetProperty("ToolPropertiesWindowSplitter1Distance", value);
            }
        }

        public int? ToolPropertiesWindowSplitter2Distance
        {
            get
            {
                return GetIntPropertyValue("ToolPropertiesWindowSplitter2Distance", null);
            }
            set
            {
                SetProperty("ToolPropertiesWindowSplitter2Distance", value);
            }
        }

        public bool AlwaysPromptForViews
        {
            get
            {
                return GetBooleanProperty("AlwaysPromptForViews", false);
            }
            set
            {
                SetProperty("AlwaysPromptForViews", value);
            }
        }

        /// <summary>
        /// Does not use this class's key store. It reads and writes the ApplicationProperties
        /// property of the same name.
        /// </summary>
        public bool UseFullParameterNameAsDefaultIdentifier
        {
            get
            {
                return ApplicationProperties.Singleton.UseFullParameterNameAsDefaultIdentifier;
            }
            set
            {
                ApplicationProperties.Singleton.UseFullParameterNameAsDefaultIdentifier = value;
            }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                string cultureName = GetProperty("CurrentCulture") as string;

                // A stored culture name is replaced by its CultureInfo. For example, a stored
                // "de-DE" becomes the de-DE CultureInfo and is written back, so later reads skip
                // this branch.
                if (!string.IsNullOrWhiteSpace(cultureName))
                {
                    try
                    {
                        var cultureInfo = CultureInfo.GetCultureInfo(cultureName);
                        SetProperty("CurrentCulture", cultureInfo);
                    }
                    catch
                    {
                        // If GetCultureInfo throws for the stored name, en-US is stored in its
                        // place.
                        SetProperty("CurrentCulture", CultureInfo.GetCultureInfo("en-US"));
                    }
                }
                // Returns the stored CultureInfo, with en-US as the default when the key is empty.
                return (CultureInfo)GetProperty("CurrentCulture", CultureInfo.GetCultureInfo("en-US"));
            }
            set
            {
                SetProperty("CurrentCulture", value);
            }
        }

        public bool UserPromptedToSetCurrentCulture
        {
            get
            {
                // False until the setter records that the user was asked.
                return GetBooleanProperty("UserPromptedToSetCurrentCulture", false);
            }
            set
            {
                SetProperty("UserPromptedToSetCurrentCulture", value);
            }
        }

        public double NavigationHistoryPanelWidth
        {
            get
            {
                // The unboxing cast needs a stored double. The default is
                // NavigationHistoryPanelMinimumWidth, 180.
                return (double)GetProperty("NavigationHistoryPanelWidth", NavigationHistoryPanelMinimumWidth);
            }
            set
            {
                SetProperty("NavigationHistoryPanelWidth", value);
            }
        }

        public double SidePanelParameterTreeViewPanelWidth
        {
            get
            {
                // Like the other panel widths, falls back to its 180 minimum and needs a double in
                // the store.
                return (double)GetProperty("SidePanelParameterTreeViewPanelWidth", SidePanelParameterTreeViewPanelMinimumWidth);
            }
            set
            {
                SetProperty("SidePanelParameterTreeViewPanelWidth", value);
            }
        }

        public double SidePanelPagesViewPanelWidth
        {
            get
            {
                return (double)GetProperty("SidePanelPagesViewPanelWidth", SidePanelPagesViewPanelMinimumWidth);
            }
            set
            {
                SetProperty("SidePanelPagesViewPanelWidth", value);
            }
        }

        public double SidePanelPropertiesViewPanelWidth
        {
            get
            {
                return (double)GetProperty("SidePanelPropertiesViewPanelWidth", SidePanelPropertiesViewPanelMinimumWidth);
            }
            set
            {
                SetProperty("SidePanelPropertiesViewPanelWidth", value);
            }
        }

        public string[] RecentColors
        {
            get
            {
                // A new empty array is returned each time nothing is stored, so callers may get a
                // different instance on each read.
                return (string[])GetProperty("RecentColors", new string[0]);
            }
            set
            {
                SetProperty("RecentColors", value);
            }
        }

        public string ColorTheme
        {
            get
            {
                // Empty string when no theme is stored. A non-string value makes the direct cast
                // throw.
                return (string)GetProperty("ColorTheme", String.Empty);
            }

            set
            {
                SetProperty("ColorTheme", value);
            }
        }

        public double? ToolExplorerTabSplitterPosition
        {
            // Nullable splitter position: null means nothing saved, and the caller picks its own
            // layout.
            get { return (double?)GetProperty("ToolExplorerTabSplitterPosition", null); }
            set { SetProperty("ToolExplorerTabSplitterPosition", value); }
        }

        public double? GenericSettingsEditorSourceSettingsTreeSplitterPosition
        {
            // The only splitter position here with a built-in default, 370.0.
            get { return (double?)GetProperty("GenericSettingsEditorSourceSettingsTreeSplitterPosition", 370.0); }
            set { SetProperty("GenericSettingsEditorSourceSettingsTreeSplitterPosition", value); }
        } 

        public double? SettingsAssociationSplitterPosition
        {
            get { return (double?)GetProperty("SettingsAssociationSplitterPosition", null); }
            set { SetProperty("SettingsAssociationSplitterPosition", value); }
        }

        public double? DataLogPlotsSplitterPercentagePosition
        {
            // Returned as stored, with no scaling, so any percentage conversion is left to the
            // caller.
            get { return (double?)GetProperty("DataLogPlotsSplitterPercentagePosition", null); }
            set { SetProperty("DataLogPlotsSplitterPercentagePosition", value); }
        }

        public ListViewThumbnailSize LastImageRepoThumbnailSize 
        {
            // Small when nothing is stored. Stored name strings are parsed and written back by
            // GetEnumProperty.
            get { return GetEnumProperty("LastImageRepoThumbnailSize", ListViewThumbnailSize.Small); }
            set { SetProperty("LastImageRepoThumbnailSize", value); }
        }

        public ListViewThumbnailSize LastAnimationRepoThumbnailSize
        {
            get { return GetEnumProperty("LastAnimationRepoThumbnailSize", ListViewThumbnailSize.Small); }
            set { SetProperty("LastAnimationRepoThumbnailSize", value); }
        }

        public string LastDataLogFileDirectory
        {
            // Falls back to ApplicationProperties.Singleton.DataLogFileDirectory, which is read on
            // each call until a directory is saved under this key.
            get { return (string)GetProperty("LastDataLogFileDirectory", ApplicationProperties.Singleton.DataLogFileDirectory); }
            set { SetProperty("LastDataLogFileDirectory", value); }
        }

        public ITrendExportOptions TrendExportOptions
        {
            // Returns the stored options or a new TrendExportOptions. The setter accepts any
            // ITrendExportOptions.
            get { return (ITrendExportOptions)GetProperty("LastTrendExportOptions", new TrendExportOptions()); }
            set { SetProperty("LastTrendExportOptions", value); }
        }

        public bool IsTrendingToolBarMinimized
        {
            get { return GetBooleanProperty(IsTrendingToolBarMinimizedName, false); }
            set { SetProperty(IsTrendingToolBarMinimizedName, value); }
        }

        public bool IsRibbonMinimized
        {
            get { return GetBooleanProperty(IsRibbonMinimizedName, false); }
            set { SetProperty(IsRibbonMinimizedName, value); }
        }

        public bool OpenSettingsFileAfterClosingSaveSettingsWizard
        {
            get { return GetBooleanProperty(OpenSettingsFileAfterClosingSaveSettingsWizardName, false); }
            set { SetProperty(OpenSettingsFileAfterClosingSaveSettingsWizardName, value); }
        }

        public bool PromptUserWhenCreatingSettingsAndAllowPartialIsUndefined
        {
            // Defaults to true, so the prompt keeps appearing until the user turns it off.
            get { return GetBooleanProperty(PromptUserWhenCreatingSettingsAndAllowPartialIsUndefinedName, true); }
            set { SetProperty(PromptUserWhenCreatingSettingsAndAllowPartialIsUndefinedName, value); }
        }

        public string ToolDocumentFileDirectory
        {
            // Directory getters go through GetFilePath, which checks the disk. The setters store
            // the path without checking, so a saved folder that is later deleted reads back as
            // ApplicationProperties.DefaultFilePath.
            get { return GetFilePath(ToolDocumentFilePath); }
            set { SetProperty(ToolDocumentFilePath, value); }
        }

        public string ApplicationFileDirectory
        {
            get { return GetFilePath(ApplicationFilePath); }
            set { SetProperty(ApplicationFilePath, value); }
        }

        public string SettingsFileDirectory
        {
            get { return GetFilePath(SettingsFilePath); }
            set { SetProperty(SettingsFilePath, value); }
        }

        public string SidSpecFileDirectory
        {
            get { return GetFilePath(SidSpecFilePath); }
            set { SetProperty(SidSpecFilePath, value); }
        }

        public string ObjectFileDirectory
        {
            get { return GetFilePath(ObjectFilePath); }
            set { SetProperty(ObjectFilePath, value); }
        }

        public string ImageFileDirectory
        {
            get { return GetFilePath(ImageFilePath); }
            set { SetProperty(ImageFilePath, value); }
        }

        public string GapFileDirectory
        {
            get { return GetFilePath(GapFilePath); }
            set { SetProperty(GapFilePath, value); }
        }

        public bool ShowSettingsWarningWhenLoadingToADevice
        {
            // Defaults to true, so the warning shows until it is turned off.
            get { return GetBooleanProperty(ShowSettingsWarningWhenLoadingToADeviceName, true); }
            set { SetProperty(ShowSettingsWarningWhenLoadingToADeviceName, value); }
        }

        public string DefaultLoadSettingsMessage
        {
            // Returns this built-in message until a custom one is stored.
            get { return (string)GetProperty(DefaultLoadSettingsMessageName, "Please be aware that the settings being loaded are a subset of the application's settings."); }
            set { SetProperty(DefaultLoadSettingsMessageName, value); }
        }

        /// <summary>
        /// Accepts either a stored T or its name as text. Parsed text is written back as T, so each
        /// key is converted once.
        /// </summary>
        private T GetEnumProperty<T>(string propertyName, T defaultValue) where T : struct, Enum
        {
            string str = GetProperty(propertyName) as string;
            if (!String.IsNullOrEmpty(str))
            {
                T value;
                // This Enum.TryParse overload is case-sensitive and also accepts numeric strings
                // such as "3", even when no member has that value.
                if (Enum.TryParse(str, out value))
                {
                    SetProperty(propertyName, value);
                    return value;
                }
            }
            // Reached for a non-string value, an empty string or text that does not parse. The
            // stored value must then be a T, or absent, for the unboxing cast to succeed.
            return (T) GetProperty(propertyName, defaultValue);
        }

        /// <summary>
        /// Same convert-and-write-back scheme as GetEnumProperty, for bools kept as text.
        /// </summary>
        private bool GetBooleanProperty(string propertyName, bool defaultValue)
        {
            string str = GetProperty(propertyName) as string;
            if (!String.IsNullOrEmpty(str))
            {
                bool value;
                // Boolean.TryParse accepts "True" or "false" in any case, with surrounding
                // whitespace, so "  TRUE " is stored back as true.
                if (Boolean.TryParse(str, out value))
                {
                    SetProperty(propertyName, value);
                    return value;
                }
            }
            // As with enums, a stored value that is not a bool or parsable text makes this
            // unboxing cast throw.
            return (bool)GetProperty(propertyName, defaultValue);
        }

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            object networkProperties = GetProperty(networkName);

            // Any INetworkProperties stored under the name is returned as is, whatever its
            // concrete type.
            if (networkProperties != null && networkProperties is INetworkProperties)
            {
                return (INetworkProperties)networkProperties;
            }

            // Only a NetworkProperties default triggers the last-used CAN fallback. Any other
            // default comes back unchanged.
            if (defaultProperties is NetworkProperties)
            {
                return GetLastUsedCanNetworkProperties(defaultProperties);
            }
            return defaultProperties;
        }

        /// <summary>
        /// Borrows the stored configuration of the last-used CAN network when one exists; otherwise
        /// returns the caller's default.
        /// </summary>
        private INetworkProperties GetLastUsedCanNetworkProperties(INetworkProperties defaultProperties)
        {
            string lastUsedNetworkName = GetLastUsedCanNetworkName();
            if (!string.IsNullOrWhiteSpace(lastUsedNetworkName))
            {
                if (CanNetworkPropertiesExists(lastUsedNetworkName))
                {
                    // The inner call cannot recurse again: CanNetworkPropertiesExists has just
                    // confirmed that a NetworkProperties is stored under this name, so
                    // GetNetworkProperties returns it at its first check. The caller receives a
                    // new NetworkProperties built from that entry, not the stored instance.
                    return new NetworkProperties((NetworkProperties)GetNetworkProperties(lastUsedNetworkName, defaultProperties));
                }
            }

            return defaultProperties;
        }

        /// <summary>
        /// True only when the stored value is a NetworkProperties. Other INetworkProperties types
        /// under the name count as absent.
        /// </summary>
        private bool CanNetworkPropertiesExists(string networkName)
        {
            object networkProperties = GetProperty(networkName, null);

            if (networkProperties != null && networkProperties is NetworkProperties)
            {
                return true;
            }

            return false;
        }

        public void SaveNetworkProperties(string networkName, INetworkProperties properties)
        {
            // The network name itself is the key, so network entries share one key space with
            // every other setting in the store.
            SetProperty(networkName, properties);
        }

        public LocalizedString DefaultParameterIdentifier(ToolParameterName toolParameterName)
        {
            // Passes straight through to ApplicationProperties; this class adds no logic of its
            // own.
            return ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
        }

        public void Load()
        {
            // Loads the shared store from ToolKitApplication's user and common data paths.
            ApplicationProperties.Singleton.Load(ToolKitApplication.UserDataPath, ToolKitApplication.CommonDataPath);
        }

        public void Save()
        {
            // Persists the shared store, including values that the converting getters above have
            // written back.
            ApplicationProperties.Singleton.Save();
        }

        /// <summary>
        /// Returns the stored folder only if it exists on disk. For example, a null key or a
        /// deleted folder gives ApplicationProperties.DefaultFilePath.
        /// </summary>
        private string GetFilePath(string pathPropertyName)
        {
            string directoryPath = (string)GetProperty(pathPropertyName);
            return (directoryPath == null) || !System.IO.Directory.Exists(directoryPath) ? ApplicationProperties.DefaultFilePath : directoryPath;
        }

        public Hashtable GetNetworkProperties()
        {
            // Unlike the overload taking a name and default, does no lookup or fallback here; it
            // returns the table ApplicationProperties provides.
            return ApplicationProperties.Singleton.GetNetworkProperties();
        }

        /// <summary>
        /// Every read and write in this class goes through these four wrappers, so moving to
        /// another store means changing only them.
        /// </summary>
        private object GetProperty(string name)
        {
            return ApplicationProperties.Singleton.GetProperty(name);
        }

        private object GetProperty(string name, object defaultValue)
        {
            return ApplicationProperties.Singleton.GetProperty(name, defaultValue);
        }

        private void SetProperty(string name, object value)
        {
            ApplicationProperties.Singleton.SetProperty(name, value);
        }
        
        private void RemoveProperty(string name)
        {
            ApplicationProperties.Singleton.RemoveProperty(name);
        }

        public string GetLastUsedNetworkName()
        {
            // Goes through the property getter, so the legacy "DefaultComPort" move runs here as
            // well.
            return this.LastUsedNetworkName;
        }

        public string GetLastUsedCanNetworkName()
        {
            // Used by GetLastUsedCanNetworkProperties to choose which stored CAN configuration to
            // borrow.
            return this.LastUsedCanNetworkName;
        }
    }
}
