/*
 * Reports usage events and exceptions to Application Insights. The constructor sets up a
 * disk-buffered server channel and installs it on the active configuration. It then stamps the
 * client context with a hashed user id, a new session id, device details and global properties
 * that go with every later event. Each public method maps one application action to a named event
 * and turns its arguments into string properties. SetLicenseName can run at any point and affects
 * events sent after it, and Dispose sends a closing event and flushes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using System.Runtime.InteropServices;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Telemetry;
using ITelemetry = Obtanix.ToolKit.Telemetry.ITelemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.DataAccess;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKitCore.ToolValidation;

namespace Obtanix.ToolKitWpf.Telemetry
{
	/// <summary>
	/// Implements the application's own ITelemetry interface; the alias among the usings picks it
	/// over the Application Insights type of the same name.
	/// </summary>
	[ExcludeFromCodeCoverage] // Application Insights cannot be mocked (sealed)
	public class ApplicationInsightsTelemetry : ITelemetry
	{
		/// <summary>
		/// Key of the global property that SetLicenseName adds or overwrites.
		/// </summary>
		private const string LicenseName = "License Name";

		private readonly TelemetryClient _telemetryClient;

		public ApplicationInsightsTelemetry()
		{
			// The storage folder is where the channel keeps items it has not sent yet. It is the
			// common application data path with a fixed subfolder appended, so C:\ProgramData
			// becomes C:\ProgramData\Obtanix\ToolKit.
			var channel = new ServerTelemetryChannel {StorageFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obtanix\ToolKit"};
			// The channel is initialized against the active configuration and then installed on
			// it, so the client created below sends through it.
			channel.Initialize(TelemetryConfiguration.Active);

			// Developer mode makes the channel send items at once instead of batching them, and it
			// is only switched on while a debugger is attached.
			if (System.Diagnostics.Debugger.IsAttached)
				channel.DeveloperMode = true;

			TelemetryConfiguration.Active.TelemetryChannel = channel;
			// The parameterless client uses the active configuration, which is why the channel has
			// to be assigned first.
			_telemetryClient = new TelemetryClient { };

			// The user id is the first four bytes of a SHA-256 hash of "user.machine", read as an
			// Int32 and written in hex. The same account on the same machine gets the same id on
			// every run. A negative value prints in two's complement, so -1 becomes "ffffffff".
			using (var sha = SHA256.Create())
				this._telemetryClient.Context.User.Id = BitConverter.ToInt32(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.UserName + "." + Environment.MachineName)), 0).ToString("x"); // This is just a "random" id number so that we can tell how many users we have

			// A new GUID is made for each instance, so every run of the application is reported as
			// its own session.
			this._telemetryClient.Context.Session.Id = Guid.NewGuid().ToString();
			this._telemetryClient.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
			this._telemetryClient.Context.Device.Model = HostComputer.GetOemName() + " " + HostComputer.GetDeviceModel();
			// In a 64-bit process, " (x64)" is appended to the product version; otherwise the
			// plain version text is sent.
			this._telemetryClient.Context.GlobalProperties.Add("ToolKit Version", RuntimeInformation.ProcessArchitecture == Architecture.X64 ? ToolKitApplication.ProductVersion + " (x64)" : ToolKitApplication.ProductVersion.ToString());
			this._telemetryClient.Context.GlobalProperties.Add("Language", CultureInfo.InstalledUICulture.EnglishName);
			this._telemetryClient.Context.GlobalProperties.Add("Screen Resolution", HostComputer.GetScreenResolution());
			this._telemetryClient.Context.GlobalProperties.Add("DPI", HostComputer.GetDPI());
			// The hardware id is taken for the root of the drive that holds the common application
			// data folder.
			this._telemetryClient.Context.GlobalProperties.Add("Device ID", HostComputer.GetUniqueHardwareIDString(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))));

			this._telemetryClient.Flush(); // just in case we crash before we get connected (we won't get the data)
		}

		/// <summary>
		/// Sends the closing event and flushes, then blocks the calling thread for one second
		/// before returning. The pause gives the channel's background sending time to work on the
		/// flushed items.
		/// </summary>
		public void Dispose()
		{
			this._telemetryClient.TrackEvent("ToolKit Closed");
			this._telemetryClient.Flush();
			Thread.Sleep(1000);
		}

		/// <summary>
		/// Set by UsedDesignMode so that its event goes out at most once per instance.
		/// </summary>
		private bool _alreadyReportedUsedDesignMode;

		/// <summary>
		/// Each property falls back to placeholder text. SID ID needs both a session and its SID
		/// document, Session ID needs a session, and Network Name uses the network's TelemetryName.
		/// </summary>
		public void SessionConnected(INetwork network, ISession session)
		{
			_telemetryClient.TrackEvent("Session Connected", new Dictionary<string, string> {{ "SID ID", ((session == null) || (session.SidDocument == null)) ? "Unknown SID ID" : session.SidDocument.Identifier.ToString() }, { "Session ID",  (session == null) ? "Unknown Session ID" : session.Identifier }, { "Network Name",  (network == null) ? "Unknown Network" : network.TelemetryName }});
		}

		/// <summary>
		/// Uses the same placeholders as SessionConnected, but the network is reported through
		/// ToString instead of TelemetryName.
		/// </summary>
		public void SessionDisconnected(INetwork network, ISession session)
		{
			_telemetryClient.TrackEvent("Session Disconnected", new Dictionary<string, string> {{ "SID ID", ((session == null) || (session.SidDocument == null)) ? "Unknown SID ID" : session.SidDocument.Identifier.ToString() }, { "Session ID",  (session == null) ? "Unknown Session ID" : session.Identifier }, { "Network Name",  (network == null) ? "Unknown Network" : network.ToString() }});
		}

		/// <summary>
		/// Quick tools report page statistics; ordinary tools report only the file name without its
		/// folder. Each count is the number of pages holding a control of that descriptor type at
		/// any nesting depth. For example, one page containing both a data grid and a trend chart
		/// adds one to each of those two counts.
		/// </summary>
		public void ToolClosed(ToolDocument toolDocument)
		{
			if (toolDocument.IsQuickTool)
			{
				// Requires the quick tool to have at least one online view, and only the first
				// view's children of type Page are counted.
				var pages = toolDocument.OnlineViews[0].PageContainers.OfType<Page>().ToArray();
				_telemetryClient.TrackEvent("Quick Tool Closed", new Dictionary<string, string>
                    {
                        { "Tool Name", Path.GetFileName(toolDocument.FileName) },
                        { "Pages", pages.Length.ToString() },
                        { "Data Grid Pages", pages.Where(page => page.IsChildAtAnyLevelOfType(typeof(DataGridDescriptor))).Count().ToString()},
                        { "Trend Chart Pages", pages.Where(page => page.IsChildAtAnyLevelOfType(typeof(TrendChartDescriptor))).Count().ToString()},
                        { "2D Lookup Table Pages", pages.Where(page => page.IsChildAtAnyLevelOfType(typeof(LookupTable2DDescriptor))).Count().ToString()},
                        { "3D Lookup Table Pages", pages.Where(page => page.IsChildAtAnyLevelOfType(typeof(LookupTable3DDescriptor))).Count().ToString()},
                        { "Event Status Pages", pages.Where(page => page.IsChildAtAnyLevelOfType(typeof(EventStatusControlDescriptor))).Count().ToString()},
                        { "Logic Manager Pages", pages.Where(page => page.IsChildAtAnyLevelOfType(typeof(LogicManagerControlDescriptor))).Count().ToString()}
                    });
			}
			else
				_telemetryClient.TrackEvent("Tool Closed", new Dictionary<string, string> { { "Tool Name", Path.GetFileName(toolDocument.FileName) }});
		}
		
		/// <summary>
		/// The event name depends on the quick-tool flag, and the format version is sent as text.
		/// </summary>
		public void ToolOpened(ToolDocument toolDocument)
		{
			_telemetryClient.TrackEvent(toolDocument.IsQuickTool ? "Quick Tool Opened" : "Tool Opened", new Dictionary<string, string> { { "Tool Name", Path.GetFileName(toolDocument.FileName) }, { "Serialization Version", toolDocument.FormatVersion.ToString() } });
		}

		public void NewToolCreated()
		{
			this._telemetryClient.TrackEvent("New Tool Created");
		}

		public void NewQuickToolCreated()
		{
			this._telemetryClient.TrackEvent("New Quick Tool Created");
		}

		public void UsedDesignMode()
		{
			// we only want to report this once per run of ToolKit
			if (_alreadyReportedUsedDesignMode)
				return;

			_telemetryClient.TrackEvent("Used Design Mode");

			_alreadyReportedUsedDesignMode = true;
		}

		public void UsedToolHelp()
		{
			this._telemetryClient.TrackEvent("Used Tool Help");
		}

		public void UsedImageLibrary()
		{
			this._telemetryClient.TrackEvent("Used Image Library");
		}

		public void UsedTrendChartConfigurations()
		{
			this._telemetryClient.TrackEvent("Used Trend Chart Configurations");
		}

		public void StartedCircularTrendBuffer()
		{
			this._telemetryClient.TrackEvent("Started Circular Trend Buffer");
		}

		/// <summary>
		/// Thread.Name is null for a thread that was never named, so the property value can be
		/// null.
		/// </summary>
		public void UnhandledException(Exception e)
		{
			this._telemetryClient.TrackException(e, new Dictionary<string, string> { { "Thread", Thread.CurrentThread.Name } });
		}

		/// <summary>
		/// Overwrites an existing value instead of calling Add again, because Add throws on a key
		/// that is already present.
		/// </summary>
		public void SetLicenseName(string name)
		{
			if (_telemetryClient.Context.GlobalProperties.ContainsKey(LicenseName))
				_telemetryClient.Context.GlobalProperties[LicenseName] = name;
			else
				_telemetryClient.Context.GlobalProperties.Add(LicenseName, name);
		}
		
		/// <summary>
		/// Each option is sent as its Boolean text, True or False, next to the raw search text and
		/// scope.
		/// </summary>
		public void Search(string searchText, bool matchCase, bool matchWholeWord, bool useRegularExpressions, bool useWildCards, string searchScope, bool searchIdentifiers, bool searchUnits, bool searchParameterNames, bool searchDescriptions, bool isInDesignMode)
		{
			this._telemetryClient.TrackEvent("Search", new Dictionary<string, string>
			{ 
				{ "Search Text", searchText }, 
				{"Match Case", matchCase.ToString()},
				{"Match Whole Word", matchWholeWord.ToString()},
				{"Use Regular Expressions", useRegularExpressions.ToString()},
				{"Use Wildcards", useWildCards.ToString()},
				{"Search Scope", searchScope},
				{"Search Identifiers", searchIdentifiers.ToString()},
				{"Search Units", searchUnits.ToString()},
				{"Search Parameter Names", searchParameterNames.ToString()},
				{"Search Descriptions", searchDescriptions.ToString()},
				{"Is In Design Mode", isInDesignMode.ToString()}
			});

		}

		public void Replace(string searchText, string replaceText, string replaceLevel)
		{
			this._telemetryClient.TrackEvent("Replace", new Dictionary<string, string>
			{ 
				{ "Search Text", searchText }, 
				{ "Replace Text", replaceText },
				{ "Replace Level", replaceLevel }
			});

		}

		/// <summary>
		/// Sends the skip level under its own key where Replace sends the replace level.
		/// </summary>
		public void SkipReplace(string searchText, string replaceText, string skipLevel)
		{
			this._telemetryClient.TrackEvent("Replace", new Dictionary<string, string>
			{ 
				{ "Search Text", searchText }, 
				{ "Replace Text", replaceText },
				{ "Skip Level", skipLevel }
			});

		}

		public void TrendTearOff()
		{
			this._telemetryClient.TrackEvent("Trend Tear Off");
		}

		public void TrendOnTheFly()
		{
			this._telemetryClient.TrackEvent("Trend On The Fly");
		}

		public void SidProjectOpened()
		{
			this._telemetryClient.TrackEvent("Sid Project Opened");
		}

		public void ShowAllHistory()
		{
			this._telemetryClient.TrackEvent("Show All History");
		}

		public void SaveSettings()
		{
			this._telemetryClient.TrackEvent("Save Settings");
		}

		public void LoadSettings()
		{
			this._telemetryClient.TrackEvent("Load Settings");
		}
		/// <summary>
		/// The flag separates the first comparison in a window from later ones in the same window.
		/// </summary>
		public void CompareSettings(bool isSubsequentCompareInWindow)
		{
			this._telemetryClient.TrackEvent("Compare Settings", new Dictionary<string, string>{ {"Is subsequent compare", isSubsequentCompareInWindow.ToString() } });
		}

		public void ReassociateSettings()
		{
			this._telemetryClient.TrackEvent("Reassociate Settings");
		}

		public void LoadApplication(bool preservedSettings, string firmwareFileName)
		{
			this._telemetryClient.TrackEvent("Load Application", new Dictionary<string, string>
			{ 
				{ "Firmware File Name", firmwareFileName },
				{ "Preserved Settings", preservedSettings.ToString() }
			});
		}

		public void DataLogOpened(string fileExtension)
		{
			this._telemetryClient.TrackEvent("DataLog Opened", new Dictionary<string, string>
			{ 
				{ "DataLog File Extension", fileExtension }
			});
		}

		public void DataLogMerged(string fileExtension)
		{
			this._telemetryClient.TrackEvent("DataLog Merged", new Dictionary<string, string>
			{ 
				{ "DataLog File Extension", fileExtension }
			});
		}

		public void DataLogOverlaid(string fileExtension)
		{
			this._telemetryClient.TrackEvent("DataLog Overlayed", new Dictionary<string, string>
			{ 
				{ "DataLog File Extension", fileExtension }
			});
		}

		public void UsedCalculatedDataLogParameter(string expression)
		{
			this._telemetryClient.TrackEvent("Used Calculated DataLog Parameter", new Dictionary<string, string>
			{ 
				{ "Expression", expression }
			});
		}

		/// <summary>
		/// exportOptions must not be null, and each option is sent as its ToString text.
		/// </summary>
		public void DataLogExported(string exportFileExtension, ITrendExportOptions exportOptions)
		{
			this._telemetryClient.TrackEvent("DataLog Exported", new Dictionary<string, string>
			{ 
				{ "Export File Extenseion", exportFileExtension }, 
				{ "Parameters", exportOptions.ExportParameters.ToString() }, 
				{ "Samples", exportOptions.ExportSamples.ToString() }, 
				{ "Exclude Calculated", exportOptions.IncludeCalculatedPlots.ToString() }, 
				{ "Resample Data Log", exportOptions.ResampleDataLog.ToString() }, 
				{ "Resample Rate ms", exportOptions.ResampleRateSeconds.ToString() }
			});
		}

		public void TrendChartExported(string exportFileExtension, ITrendExportOptions exportOptions)
		{
			this._telemetryClient.TrackEvent("DataLog Exported", new Dictionary<string, string>
			{ 
				{ "Export File Extenseion", exportFileExtension }, 
				{ "Parameters", exportOptions.ExportParameters.ToString() }, 
				{ "Samples", exportOptions.ExportSamples.ToString() }, 
				{ "Exclude Calculated", exportOptions.IncludeCalculatedPlots.ToString() }, 
				{ "Resample Data Log", exportOptions.ResampleDataLog.ToString() }, 
				{ "Resample Rate ms", exportOptions.ResampleRateSeconds.ToString() }
			});
		}
	
		/// <summary>
		/// Results are grouped by rule type, and each group adds one property keyed by the type's
		/// short Name. For example, three results of one type whose rule has ShowResults true give
		/// "Isues found : 3 , ShowResults : True". Rule types with no results add nothing. Add
		/// throws if two groups share a Name, or if a Name equals "Tool Name".
		/// </summary>
		public void ToolValidated(string toolName, IEnumerable<IToolValidationRule> validationRules, IEnumerable<IValidationResult> validationResults)
		{
			var properties = new Dictionary<string, string> { { "Tool Name", toolName } };
			foreach (var group in validationResults.GroupBy(r => r.RuleType))
			{
				var ruleName = group.Key.Name;
				var numFoundIssues = group.Count();
				var showIssues = false;
				// Matches on the exact runtime type, so a rule that is a subclass of the result's
				// type does not count. If no rule matches, ShowResults is reported as False.
				var actualRule = validationRules.FirstOrDefault(r => r.GetType().Equals(group.Key));
				if (actualRule != null)
					showIssues = actualRule.ShowResults;

				properties.Add(ruleName, $"Isues found : {group.Count()} , ShowResults : {showIssues}");
			}
			this._telemetryClient.TrackEvent("Tool Validated", properties);

		}

		public void UsedGapApi(string apiCall, string gapApplicationName)
		{
			this._telemetryClient.TrackEvent("Used GAP API", new Dictionary<string, string>
			{ 
				{ "GAP Application", gapApplicationName }, 
				{ "API Call", apiCall }
			});
		}

		/// <summary>
		/// The API version is sent as decimal text.
		/// </summary>
		public void UsedToolKitApi(int apiVersion, string apiCall)
		{
			this._telemetryClient.TrackEvent("Used ToolKit API", new Dictionary<string, string>
			{ 
				{ "API Version", apiVersion.ToString() }, 
				{ "API Call", apiCall }
			});
		}

	}
}
