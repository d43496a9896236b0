using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using System.Resources;
using Obtanix.Sid;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Diagnostics;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolSpecification;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    /// <summary>
    /// This class provides a method interface to the automation framework.  
    /// </summary>
    public static partial class Tasks
    {
        /// <summary>
        /// This method is deprecated and will be removed in a future version.
        /// </summary>
        /// <param name="filePath">The full path for the settings file.</param>
        /// <param name="networkName">The network name, such as a serial or CAN port.</param>
        /// <param name="deviceId">The Servlink device ID.</param>
        /// <param name="sidPath">The location to the folder containing the SID for the device</param>
        /// <param name="strictCompatibility">True to generate an exception if the settings cannot be written to the device.  False to ignore any inadequate settings file errors.</param>
        /// <param name="password">The security Password for the device; if applicable</param>
        /// <param name="securityLevel">The security Level of access to the device</param>
        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static void LoadSettings(string filePath, string networkName, string deviceId, string sidPath, bool strictCompatibility, string password, int securityLevel)
        {
            using (Session session = Tasks.CreateSession(networkName, deviceId, sidPath, password, securityLevel))
            {
                session.LoadSettings(filePath, strictCompatibility);

                // Session operations report failure through the Exception property, not by
                // throwing, so it is checked and rethrown before the session is disposed.
                if (session.Exception != null)
                {
                    throw session.Exception;
                }
            }
        }

        /// <summary>
        /// This method is deprecated and will be removed in a future version.
        /// </summary>
        /// <param name="filePath">The full path to the folder containing the settings files.</param>
        /// <param name="networkName">The network name, such as a serial or CAN port.</param>
        /// <param name="deviceId">The Servlink device ID.</param>
        /// <param name="sidPath">The location to the folder containing the SID for the device</param>
        /// <param name="settingsGroupNames">The groups of setting to save to the device.</param>
        /// <param name="password">The security Password for the device; if applicable</param>
        /// <param name="securityLevel">The security Level of access to the device</param>
        /// <param name="notes">User Notes to store with the device settings.</param>
        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static void SaveSettings(string filePath, string networkName, string deviceId, string sidPath, string[] settingsGroupNames, string password, int securityLevel, string notes)
        {
            using (Session session = Tasks.CreateSession(networkName, deviceId, sidPath, password, securityLevel))
            {
                session.SaveSettings(filePath, settingsGroupNames, notes);

                // Same rule as LoadSettings: a failed save is only visible through
                // session.Exception.
                if (session.Exception != null)
                {
                    throw session.Exception;
                }
            }
        }

        /// <summary>
        /// This method is deprecated and will be removed in a future version.
        /// </summary>
        /// <param name="filePath">The full path for the application SWLoadFile.</param>
        /// <param name="networkName">The network name, such as a serial or CAN port.</param>
        /// <param name="deviceId">The Servlink device ID.</param>
        /// <param name="securityPasswordProvider">
        /// An <see cref="ISecurityPasswordProvider"/>.
        /// This is implemented by a user to provide the password that is required to download the SWLoadFile.
        /// </param>
        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static void LoadApplication(string filePath, string networkName, string deviceId, ISecurityPasswordProvider securityPasswordProvider)
        {
            using (SerialNetwork network = Tasks.CreateSerialNetwork(networkName, SerialBaudRate.AutoDetection))
            {
                // Passes null as the last argument; the password provider is the only way a
                // required password reaches the programming step.
                network.ProgramDeviceServlink(filePath, securityPasswordProvider, (Action<Progress>)null);
            }
        }

        /// <summary>
        /// This method is deprecated and will be removed in a future version.
        /// </summary>
        /// <param name="filePath">The full path for the settings file.</param>
        /// <param name="networkName">The network name, such as a serial or CAN port.</param>
        /// <param name="deviceId">The Servlink device ID.</param>
        /// <param name="sidPath">The location to the folder containing the SID for the device</param>
        /// <param name="settingsGroupNames">The groups of setting to save to the device.</param>
        /// <param name="password">The security Password for the device; if applicable</param>
        /// <param name="securityLevel">The security Level of access to the device</param>
        /// <returns>bool: true if successful</returns>
        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static bool DeviceSettingsMatch(string filePath, string networkName, string deviceId, string sidPath, string[] settingsGroupNames, string password, int securityLevel)
        {
            using (Session session = Tasks.CreateSession(networkName, deviceId, sidPath, password, securityLevel))
            {
                bool result = session.DeviceSettingsMatch(filePath, settingsGroupNames);

                // The comparison result is discarded when the session recorded an error, so a
                // false result never hides a failure.
                if (session.Exception != null)
                {
                    throw session.Exception;
                }

                return result;
            }
        }

        /// <summary>
        /// This method Builds a SID file from the given SID project and missing active object files.
        /// </summary>
        /// <param name="projectFilePath">File path for the SID project file.</param>
        /// <param name="objectFilePath">Path for active export files.</param>
        /// <param name="saveProjectChanges">True will save project changes if necessary.  If False then and exception will be raised if project changes are needed.</param>
        /// <returns>Read only collection of warnings, e.g. missing parameter exports.</returns>
        public static ICollection<string> BuildSid(string projectFilePath, string objectFilePath, bool saveProjectChanges)
        {
            List<string> warnings = new List<string>();
            try
            {
                SidProjectDocument sidProject = SidProjectDocument.Create(projectFilePath, objectFilePath, warnings);
                // HasChanged means the object files changed the project while it was loaded. The
                // project must be saved or rejected before the SID file is written, so a SID is
                // never built from unsaved project changes.
                if (sidProject.HasChanged)
                {
                    if (saveProjectChanges)
                    {
                        sidProject.Save();
                    }
                    else
                    {
                        throw new Exception("The object file caused changes to the SID project that need to be reviewed and saved before a SID is built.  Open and save the project manually.");
                    }
                }
                // Runs only when the project has no pending changes or they were just saved.
                sidProject.WriteToSidFile();

                // Filled by SidProjectDocument.Create; the read-only wrapper keeps callers from
                // changing the list.
                return warnings.AsReadOnly();
            }
            catch (Exception ex)
            {
                // Every failure, including the unsaved-changes error above, is wrapped with both
                // paths and keeps the original as the inner exception.
                throw new Exception(string.Format("Failed to create SID using projectFile={0}; objectFile={1}.  {2}", projectFilePath, objectFilePath, ex.Message), ex);
            }
        }

        /// <summary>
        /// This method creates an object of type Settings with all parameters from all groups defined by SID specificaion in the supplied path
        /// </summary>
        /// <param name="sidSpecification">This string contains the list of hardware and application SIDs to include in the settings object</param>
        /// <param name="sidFilePath">This string is the path to a file or a folder containig the SID files on the PC</param>
        /// <returns>Settings: An object that contains the setting information for the specified group.</returns>
        public static Settings CreateSettings(string sidSpecification, string sidFilePath)
        {
            // An empty group filter with createEmptySettings false.
            return CreateSettings(sidSpecification, sidFilePath, new string[] { }, false);
        }

        public static Settings CreateSettings(string sidSpecification, string sidFilePath, bool createEmptySettings)
        {
            return CreateSettings(sidSpecification, sidFilePath, new string[] { }, createEmptySettings);
        }

        /// <summary>
        /// This method creates an object of type Settings with supplied group names defined by SID specificaion in the supplied path
        /// </summary>
        /// <param name="sidSpecification">This string contains the list of hardware and application SIDs to include in the settings object</param>
        /// <param name="sidFilePath">This string is the path to a file or a folder containig the SID files on the PC</param>
        /// <param name="settingsGroupNames">p_settingsGroupNames - This is an array of setting group names (ie: FuelSystem, Startup etc)</param>
        /// <returns>Settings: An object that contains the setting information for the specified group.</returns>
        public static Settings CreateSettings(string sidSpecification, string sidFilePath, string[] settingsGroupNames)
        {
            // Only the first compatible set of documents is used, and only its first document
            // supplies groups.
            List<ISidDocument> sidDocuments = GetSidDocumentProvider(sidFilePath).GetFirstCompatibleSidDocuments(new string[] { sidSpecification });

            if (sidDocuments == null || sidDocuments.Count == 0)
            {
                throw new ArgumentException("No SID files that support the SID specification found");
            }

            List<GroupDescriptor> groups = new List<GroupDescriptor>();

            // Group names are matched exactly and are case-sensitive; unknown names are skipped
            // silently. An empty array leaves the list empty. This overload always passes false
            // for createEmptySettings.
            foreach (string groupName in settingsGroupNames)
            {
                foreach (GroupDescriptor group in sidDocuments[0].GroupDescriptors.Values)
                {
                    if (group.Name.Equals(groupName))
                    {
                        groups.Add(group);
                        break;
                    }
                }
            }

            return new Settings(sidDocuments[0], groups, false);
        }

        /// <summary>
        /// Create a settings object from the given settings specification and SID file path.  This method allows you to specify if you want to initialize the created settings object with logic default or current device values.
        /// </summary>
        /// <param name="sidSpecification">A semi colon (;) separated list of SID IDS</param>
        /// <param name="sidFilePath">The full path to the SID document.</param>
        /// <param name="settingsGroupNames">The filter of setting groups to included in Settings object.  An empty array will include all groups.</param>
        /// <param name="createEmptySettings">If True, the settings values will be set to the logic default values.  If False, the sid setting values will be null.</param>
        /// <returns></returns>
        public static Settings CreateSettings(string sidSpecification, string sidFilePath, string[] settingsGroupNames, bool createEmptySettings)
        {
            // A .wstool path reads SIDs from the tool file; any other path is treated as a SID
            // file store.
            List<ISidDocument> sidDocuments = GetSidDocumentProvider(sidFilePath).GetFirstCompatibleSidDocuments(new string[] { sidSpecification });

            if (sidDocuments == null || sidDocuments.Count == 0)
            {
                throw new ArgumentException("No SID files that support the SID specification found");
            }

            List<GroupDescriptor> groups = new List<GroupDescriptor>();

            // Matching stops at the first group with the name, so a name given twice adds that
            // group twice.
            foreach (string groupName in settingsGroupNames)
            {
                foreach (GroupDescriptor group in sidDocuments[0].GroupDescriptors.Values)
                {
                    if (group.Name.Equals(groupName))
                    {
                        groups.Add(group);
                        break;
                    }
                }
            }

            return new Settings(sidDocuments[0], groups, createEmptySettings);
        }

        /// <summary>
        /// Tests compatibility of the settings file with the SID file.  Getting an instance of Settings that is based on a SID helps engineers catch errors earlier in the development process.  If the SID files change frequently and versioning is not strictly controlled, the output of this method is not very useful.
        /// </summary>
        /// <param name="settingsFilePath">The path to the file containing device settings.</param>
        /// <param name="sidFilePath">The path to a SID file.</param>
        /// <returns>True if the settings file is compatible, otherwise false.</returns>
        public static bool IsSettingsBasedOnSID(string settingsFilePath, string sidFilePath)
        {
            try
            {
                using (Obtanix.Sid.SidDocument sidDocument = new Obtanix.Sid.SidDocument(sidFilePath))
                {
                    // Settings are built only to see whether the constructor throws; the object is
                    // disposed at once.
                    using (Settings settings = new Settings(settingsFilePath, sidDocument))
                    {
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing or unreadable file, is logged to trace output
                // and reported as false.
                Trace.WriteLine("AreCompatible error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Calls Horizon Settings API to open a settings file.
        /// </summary>
        /// <param name="settingsFilePath">The path to the file containing device settings.</param>
        /// <param name="sidFilePath">The path to a SID file.</param>
        /// <returns>An object containing the settings.</returns>
        public static Settings OpenSettings(string settingsFilePath, string sidFilePath)
        {
            // The SidDocument created here is not disposed by this method.
            return new Settings(settingsFilePath, new Obtanix.Sid.SidDocument(sidFilePath));
        }

        /// <summary>
        /// Creates a log for the all ToolKit (i.e. Horizon) asynchronous communications.
        /// </summary>
        /// <param name="fullLogFileName">The full path to write the log to.  If a file already exists, it will use FileMode.OpenOrCreate.</param>
        public static void StartTraceLog(String fullLogFileName)
        {
            try
            {
                // Each call adds another listener, so calling twice writes every trace line to
                // both logs.
                DiagnosticLogger ioLogger = new DiagnosticLogger(fullLogFileName);
                Trace.Listeners.Add(ioLogger);
            }
            catch (IOException e)
            {
                // Only IOException is wrapped; the inner exception is not kept, only its message.
                throw new Exception("The trace log is already in use or there was an error creating the log. This automation instance will not write to the log. " + e.Message);
            }

            // Flushing after every write keeps the log complete if the process ends abruptly.
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// This function returns a ISidDocumentProvider based on the given file path.  The file path will either be
        /// a folder path or the file path to the .wstool file that is to be opened.
        /// </summary>
        /// <param name="sidFilePath"> A folder path, or a SID object/file.</param>
        /// <returns>an object which can provide SID documents.</returns>
        private static ISidDocumentProvider GetSidDocumentProvider(string sidFilePath)
        {
            // The extension is compared case-insensitively.
            if (Path.HasExtension(sidFilePath) && Path.GetExtension(sidFilePath).Equals(".wstool", StringComparison.InvariantCultureIgnoreCase))
            {
                // Checked only for tool files; folder and SID file paths go to the store without a
                // check.
                if (!File.Exists(sidFilePath))
                {
                    throw new ArgumentException("Invalid file path");
                }

                return SealedToolDocument.Open(sidFilePath, Path.GetFileNameWithoutExtension(sidFilePath), new Obtanix.ToolKit.LegacyUISerialization.LegacyUIDeserializer(), ServiceProvider.Singleton);
            }
            else
            {
                // The store is given a single search path and null as its first argument.
                return new Obtanix.ToolKit.SidSelection.SidFileStore(null, new string[] { sidFilePath });
            }
        }
    }
}
