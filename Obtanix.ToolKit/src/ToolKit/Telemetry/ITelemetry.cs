using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.ToolValidation;

namespace Obtanix.ToolKit.Telemetry
{
    /// <summary>
    /// Usage events the tool reports; the application hands in the implementation. Disposing
    /// reports the end of the run.
    /// </summary>
    public interface ITelemetry : IDisposable
    {
        void SessionConnected(INetwork network, ISession session);

        void SessionDisconnected(INetwork network, ISession session);

        void ToolClosed(ToolDocument toolDocument);

        /// <summary>
        /// ToolOpened and ToolClosed each receive the tool document concerned.
        /// </summary>
        void ToolOpened(ToolDocument toolDocument);

        void NewToolCreated();

        void NewQuickToolCreated();

        void UsedDesignMode();

        void UsedToolHelp();

        /// <summary>
        /// An image was taken from one of the installed image libraries.
        /// </summary>
        void UsedImageLibrary();

        void UsedTrendChartConfigurations();

        void StartedCircularTrendBuffer();

        void UnhandledException(Exception e);

        void SetLicenseName(string name);

        /// <summary>
        /// Called once per search with every option as set. The scope is passed as text.
        /// </summary>
        void Search(string searchText, bool matchCase, bool matchWholeWord, bool useRegularExpressions, bool useWildCards, string searchScope, bool searchIdentifiers, bool searchUnits, bool searchParameterNames, bool searchDescriptions, bool isInDesignMode);

        /// <summary>
        /// The level is passed as text, as in SkipReplace.
        /// </summary>
        void Replace(string searchText, string replaceText, string replaceLevel);

        void SkipReplace(string searchText, string replaceText, string skipLevel);

        void TrendTearOff();

        void TrendOnTheFly();

        void SidProjectOpened();

        void ShowAllHistory();

        void SaveSettings();

        void LoadSettings();

        void CompareSettings(bool isSubsequentCompareInWindow);

        void ReassociateSettings();

        void LoadApplication(bool preservedSettings, string firmwareFileName);

        void DataLogOpened(string fileExtension);

        void DataLogMerged(string fileExtension);

        void DataLogOverlaid(string fileExtension);

        void UsedCalculatedDataLogParameter(string expression);

        /// <summary>
        /// Data log and trend chart exports both pass the target file extension and the options
        /// used.
        /// </summary>
        void DataLogExported(string exportFileExtension, ITrendExportOptions exportOptions);

        void TrendChartExported(string exportFileExtension, ITrendExportOptions exportOptions);

        /// <summary>
        /// Receives the named tool, the rules applied and the results they produced.
        /// </summary>
        void ToolValidated(string toolName, IEnumerable<IToolValidationRule> validationRules, IEnumerable<IValidationResult> validationResults);

        void UsedGapApi(string apiCall, string gapApplicationName);

        /// <summary>
        /// The API version is passed as a number next to the call name.
        /// </summary>
        void UsedToolKitApi(int apiVersion, string apiCall);
    }
}
