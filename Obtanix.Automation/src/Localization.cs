/*
 * Adds localization resources to tool files using a localization add-in chosen by its DLL file
 * name. LocalizeTool rewrites a tool in place, backing it up first and restoring it if the save
 * fails. CreateLocalizedTool first saves a copy under a new output path and then localizes that
 * copy, leaving the source content alone. Both resolve an empty add-in folder to a default under
 * the common application data folder, validate their inputs, and set the global
 * LocalizationProvider folder before loading the document, clearing the provider in a finally
 * block on every path. Saves go through SaveTool, which returns a result instead of throwing; the
 * callers turn a failed result into an exception.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit;
using Obtanix.ToolKit.LegacyUISerialization;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.Automation
{
    internal static class Localization
    {
        private static readonly string _defaultLocalizationAddInsPath =
            Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData), "Obtanix", "ToolKit", "LocalizationAddIn");

        /// <summary>
        /// Outcome of SaveTool. Success defaults to false and ErrorMessage to null until SaveTool
        /// sets them.
        /// </summary>
        internal class ToolSaveResult
        {
            public bool Success;
            public string ErrorMessage;
        }

        public static void LocalizeTool(string toolFilePath, string localizationAddInName, string localizationAddInsPath, IServiceProvider serviceProvider)
        {
            try
            {
                // Only an empty string selects the default folder. A null path throws
                // NullReferenceException here, and the finally block still clears the provider.
                if (localizationAddInsPath.Equals(string.Empty))
                    localizationAddInsPath = _defaultLocalizationAddInsPath;

                ValidateInputParameters(toolFilePath, localizationAddInName, localizationAddInsPath);

                var result = new ToolSaveResult();

                var toolBackupFile = new BackupFile(toolFilePath);
                toolBackupFile.Backup();
                // FileShare.ReadWrite lets SaveTool reopen this same path with FileMode.Create
                // while this read stream is still open.
                using (
                    var fileStream = new FileStream(toolFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var toolName = Path.GetFileNameWithoutExtension(toolFilePath);
                    Obtanix.Localize.LocalizationProvider.LocalizationAddInFolderPath = localizationAddInsPath;
                    using (var toolDocument= ToolDocument.Open(fileStream, toolName, new LegacyUIDeserializer(), serviceProvider))
                    {
                        CreateLocalization(toolDocument, toolFilePath, toolName, localizationAddInName);
                        // The same path is passed as both source and output, so the document
                        // overwrites the file it was loaded from.
                        result = SaveTool(toolFilePath, toolDocument, toolFilePath, false);
                    }
                }
                if (!result.Success)
                {
                    // The file that the failed save may have truncated is deleted before the
                    // backup is restored.
                    File.Delete(toolFilePath);
                    toolBackupFile.Restore();
                    throw new Exception(result.ErrorMessage);
                }
            }
            finally
            {
                LocalizationProvider.Clear();
            }
        }

        public static void CreateLocalizedTool(string toolFilePath, string localizationAddInName, string outputToolFilePath, string localizationAddInsPath, IServiceProvider serviceProvider)
        {
            try
            {
                if (localizationAddInsPath.Equals(string.Empty))
                    localizationAddInsPath = _defaultLocalizationAddInsPath;
            
                ValidateInputParameters(toolFilePath, localizationAddInName, localizationAddInsPath);

                var createResult = new ToolSaveResult();
                var localizeResult = new ToolSaveResult();

                // Opened for read and write with no sharing, so the source is held exclusively
                // while the copy is made.
                using (var fileStream = new FileStream(toolFilePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    var toolName = Path.GetFileNameWithoutExtension(toolFilePath);
                    Obtanix.Localize.LocalizationProvider.LocalizationAddInFolderPath = localizationAddInsPath;
                    using (var toolDocument = ToolDocument.Open(fileStream, toolName, new LegacyUIDeserializer(), serviceProvider))
                    {
                        // Renaming the document first makes the copy carry the output file's name.
                        toolDocument.FileName = Path.GetFileNameWithoutExtension(outputToolFilePath);
                        // With isNewFile true the stream is created on the output path, so the
                        // source file is not written.
                        createResult = SaveTool(toolFilePath, toolDocument, outputToolFilePath, true);

                        if (!createResult.Success)
                        {
                            throw (new Exception(string.Format("Failed to create localized tool working copy. {0}", createResult.ErrorMessage)));
                        }
                    }
                }
                using (var fileStream = new FileStream(outputToolFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var toolName = Path.GetFileNameWithoutExtension(outputToolFilePath);

                    using (var toolDocument = ToolDocument.Open(fileStream, toolName, new LegacyUIDeserializer(), serviceProvider))
                    {
                        CreateLocalization(toolDocument, outputToolFilePath, toolName, localizationAddInName);
                        // The stream opens on the output file, the first argument; the source path
                        // reaches SaveTo only as its name argument.
                        localizeResult = SaveTool(outputToolFilePath, toolDocument, toolFilePath, false);
                    }
                }
                if (!localizeResult.Success)
                {
                    // Only the output is deleted, because this second pass never writes the
                    // source.
                    File.Delete(outputToolFilePath);
                    throw new Exception(localizeResult.ErrorMessage);
                }
            }
            finally
            {
                LocalizationProvider.Clear();
            }
        }

        /// <summary>
        /// Checks the tool file, then the folder, then the add-in, so the first check that fails
        /// decides which exception is thrown.
        /// </summary>
        private static void ValidateInputParameters(string toolFilePath, string localizationAddInName, string localizationAddInsPath)
        {
            if (!File.Exists(toolFilePath))
            {
                throw new FileNotFoundException("Invalid tool file path");
            }
            if (!Directory.Exists(localizationAddInsPath))
            {
                throw new DirectoryNotFoundException(string.Format("Localization AddIn directory {0} not found", localizationAddInsPath));
            }
            if (!IsLocalizationAddInNameValid(localizationAddInName, localizationAddInsPath))
            {
                throw new FileNotFoundException(string.Format("Localization AddIn library {0} not found", localizationAddInName)); 
            }
        }

        /// <summary>
        /// isNewFile picks the path the stream opens on: outputToolFilePath when true,
        /// existingToolFilePath when false. outputToolFilePath goes to SaveTo either way.
        /// FileMode.Create truncates any existing file before writing.
        /// </summary>
        private static ToolSaveResult SaveTool(string existingToolFilePath, ToolDocument toolDocument, string outputToolFilePath, bool isNewFile)
        {
            var result = new ToolSaveResult();

            try
            {
                if (isNewFile)
                {
                    using (var newFileStream = new FileStream(outputToolFilePath, FileMode.Create, FileAccess.Write))
                    {
                        toolDocument.SaveTo(outputToolFilePath, newFileStream);
                    }
                }
                else
                {
                    using (var fs = new FileStream(existingToolFilePath, FileMode.Create, FileAccess.Write))
                    {
                        toolDocument.SaveTo(outputToolFilePath, fs);
                    }
                }
                result.Success = true;
            }
            catch (Exception e)
            {
                // Any exception becomes Success false with its message, so SaveTool itself does
                // not throw.
                result.Success = false;
                result.ErrorMessage = e.Message;
            }
            return result;
        }

        private static void CreateLocalization(ToolDocument toolDocument, string toolFilePath, string defaultToolName, string localizationAddInName)
        {
            toolDocument.FileName = defaultToolName;
            toolDocument.LocalizationAddInName = localizationAddInName;
            toolDocument.SetLocalizationIndices();
            // Example: for C:\tools\Pump.wtool the name is Pump, and the resources folder becomes
            // C:\tools\Pump.wtool.Resources, created if absent.
            var toolDir = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(toolFilePath), toolDocument.FileName + ".wtool.Resources"));

            if (!toolDir.Exists)
            {
                toolDir.Create();
            }
            toolDocument.CreateLocalizations(toolDir);
        }

        /// <summary>
        /// Compares only file names, exactly and case-sensitively with the extension included,
        /// against DLLs in the top folder: French.dll matches a French.dll file, but French or
        /// french.dll does not.
        /// </summary>
        private static bool IsLocalizationAddInNameValid(string localizationAddInName, string localizationAddInsPath)
        {
            string[] localizationAddInList = Directory.GetFiles(localizationAddInsPath, "*.dll");
            foreach (var localizationAddIn in localizationAddInList)
            {
                if (Path.GetFileName(localizationAddIn).Equals(localizationAddInName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
