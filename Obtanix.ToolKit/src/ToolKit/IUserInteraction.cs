using System.Collections.Generic;
using System.Threading.Tasks;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// What the view models ask of the user: messages and questions, the wait cursor, dialogs for
    /// their view models and file, folder and image prompts. The application hands in the
    /// implementation for its window; each prompt returns false (or null) when the user cancels.
    /// </summary>
    public interface IUserInteraction
    {
        /// <summary>
        /// The window the dialogs and messages are parented to.
        /// </summary>
        object Owner { get; }

        /// <summary>
        /// The number format values are shown in unless a component sets its own.
        /// </summary>
        NumberFormat PreferredNumberFormat { get; }

        ITelemetry Telemetry { get; }

        /// <summary>
        /// The clipboard that array and table editors copy to and paste from.
        /// </summary>
        AbstractClipboard Clipboard { get; }

        void ActivateOwner();

        void InformUser(string title, string message);

        bool InformUserAndWaitForAcknowledgement(string title, string message);

        void WarnUser(string title, string message);

        bool WarnUserYesNo(string title, string question);

        void DisplayError(string title, string message);

        UserSelection AskUserYesNoCancel(string title, string question);

        bool AskUserYesNo(string title, string question);

        bool AskUserToEditPartialUndefinedSettingsFile();

        /// <summary>
        /// Shows the wait cursor and blocks input until the matching StopWaiting.
        /// </summary>
        void Wait();

        void StopWaiting();

        /// <summary>
        /// Asks the UI to re-evaluate what can execute, e.g. after a value a command depends on
        /// changed.
        /// </summary>
        void RequestUIUpdate();

        /// <summary>
        /// Shows the dialog for the view model modally; true when the user accepted it.
        /// </summary>
        bool ShowDialog(object viewModel);

        /// <summary>
        /// Shows the dialog for the view model without waiting; userInteraction is parented to
        /// that dialog while it is open.
        /// </summary>
        Task<bool?> ShowDialogAsync(object viewModel, out IUserInteraction userInteraction);

        bool PromptForFolderPath(out string folderPath, string initialFolder);

        bool PromptForUserOptionsFile(out string fileName, string initialDirectory, string title);

        bool PromptForGapFile(out string fileName);

        bool PromptForDataLogFile(out string[] fileNames, string initialDirectory, string fileFilter, string initialFileName = null, string title = "Open Data Log");

        bool PromptToSaveDataLogOptionsFile(out string fileName, string initialFileName, string initialDirectory, string title = "Save Configuration");

        bool PromptForFileName(out string[] fileNames, string initialDirectory, string filter, string title = "Open", string initialFileName = null, bool multiSelect = false);

        bool PromptToSaveFileName(out string selectedFileName, string initialFileName, string initialDirectory, string filter, string title = "Save", string defaultExtension = "");

        bool PromptToSaveHTMLFile(out string fileName, string initialFileName);

        /// <summary>
        /// The web page the events of an event list are exported to, or null when cancelled.
        /// </summary>
        string PromptForEventExportFileName();

        /// <summary>
        /// The settings file name to save to, or null when cancelled.
        /// </summary>
        string PromptForSaveSettingsFileName(string initialPath);

        DataLogFileOpenAction PromptForDataLogFileOpenAction(bool existingDataLogAction);

        /// <summary>
        /// The images the user picked, empty when cancelled.
        /// </summary>
        List<ISerializableImage> OpenImageFiles();

        /// <summary>
        /// Lets the user edit the preferred number format; returns the format chosen.
        /// </summary>
        NumberFormat EditPreferredNumberFormat();
    }
}
