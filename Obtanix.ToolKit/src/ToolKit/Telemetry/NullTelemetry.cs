/*
 * Implements ITelemetry with members that do nothing, so code that reports sessions, tool use,
 * searches, settings work, data logs, validation and API calls can call this object without
 * anything being recorded or sent. Each body is empty: no argument is read, stored or checked, and
 * no member throws or returns a value.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.ToolValidation;

namespace Obtanix.ToolKit.Telemetry
{
    /// <summary>
    /// Telemetry that reports nothing: used when usage data must not be sent, e.g. while a
    /// debugger is attached.
    /// </summary>
    public class NullTelemetry : ITelemetry
    {
        /// <summary>
        /// The network and session are never dereferenced, so passing null raises nothing here; the
        /// same holds for every reference argument of this class.
        /// </summary>
        public void SessionConnected(INetwork network, ISession session)
        {
        }

        public void SessionDisconnected(INetwork network, ISession session)
        {
        }

        public void ToolClosed(ToolDocument toolDocument)
        {
        }

        public void ToolOpened(ToolDocument toolDocument)
        {
        }

        public void NewToolCreated()
        {
        }

        public void NewQuickToolCreated()
        {
        }

        public void UsedDesignMode()
        {
        }

        public void UsedToolHelp()
        {
        }

        public void UsedImageLibrary()
        {
        }

        public void UsedTrendChartConfigurations()
        {
        }

        public void StartedCircularTrendBuffer()
        {
        }

        /// <summary>
        /// The exception is neither rethrown nor logged, so whatever the caller does after
        /// reporting it decides how the error is handled.
        /// </summary>
        public void UnhandledException(Exception e)
        {
        }

        public void SetLicenseName(string name)
        {
        }

        /// <summary>
        /// None of the search text or option flags is read, so an invalid regular expression or
        /// wildcard pattern causes no error here.
        /// </summary>
        public void Search(string searchText, bool matchCase, bool matchWholeWord, bool useRegularExpressions, bool useWildCards, string searchScope, bool searchIdentifiers, bool searchUnits, bool searchParameterNames, bool searchDescriptions, bool isInDesignMode)
        {
        }

        public void Replace(string searchText, string replaceText, string replaceLevel)
        {
        }

        public void SkipReplace(string searchText, string replaceText, string skipLevel)
        {
        }

        public void TrendTearOff()
        {
        }

        public void TrendOnTheFly()
        {
        }

        public void SidProjectOpened()
        {
        }

        public void ShowAllHistory()
        {
        }

        public void SaveSettings()
        {
        }

        public void LoadSettings()
        {
        }

        public void CompareSettings(bool isSubsequentCompareInWindow)
        {
        }

        public void ReassociateSettings()
        {
        }

        public void LoadApplication(bool preservedSettings, string firmwareFileName)
        {
        }

        public void DataLogOpened(string fileExtension)
        {
        }

        public void DataLogMerged(string fileExtension)
        {
        }

        public void DataLogOverlaid(string fileExtension)
        {
        }

        public void UsedCalculatedDataLogParameter(string expression)
        {
        }

        public void DataLogExported(string exportFileExtension, ITrendExportOptions exportOptions)
        {
        }

        public void TrendChartExported(string exportFileExtension, ITrendExportOptions exportOptions)
        {
        }

        public void ToolValidated(string toolName, IEnumerable<IToolValidationRule> validationRules, IEnumerable<IValidationResult> validationResults)
        {
        }

        public void UsedGapApi(string apiCall, string gapApplicationName)
        {
        }

        public void UsedToolKitApi(int apiVersion, string apiCall)
        {
        }

        /// <summary>
        /// Holds no resources, so calling Dispose once, several times or never makes no difference,
        /// and the other members still do nothing after it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
