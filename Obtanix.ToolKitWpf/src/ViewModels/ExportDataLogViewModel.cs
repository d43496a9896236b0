/*
 * Export asks for an HTML file name, puts the user interface into a waiting state and starts
 * ExportAsync without awaiting it. ExportAsync writes the log through DataLogExporter with an HTML
 * formatter and reports memory and other failures to the user. Its finally block ends the waiting
 * state on every path.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.Trending.Export;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// Runs the HTML export of logged data; the export descriptor (range and sample providers) is
    /// read fresh on each check and each export.
    /// </summary>
    public class ExportDataLogViewModel
    {
        private Func<ExportDescriptor> _getExportDescriptor;
        private readonly IUserInteraction _userInteraction;

        public ExportDataLogViewModel(Func<ExportDescriptor> getExportDescriptor, IUserInteraction userInteraction)
        {
            _getExportDescriptor = getExportDescriptor;
            _userInteraction = userInteraction;
        }

        /// <summary>
        /// Clearing the delegate makes any ExportAsync that has not yet read the descriptor return
        /// without creating a file.
        /// </summary>
        internal void Dispose()
        {
            _getExportDescriptor = null;
        }

        /// <summary>
        /// False after Dispose, or when there is nothing to export.
        /// </summary>
        public bool CanExport()
        {
            return _getExportDescriptor?.Invoke() != null;
        }

        public void Export()
        {
            string fileName;
            // Cancelling the save prompt leaves before Wait, so no StopWaiting call is owed.
            if (!_userInteraction.PromptToSaveHTMLFile(out fileName, string.Empty))
                return;

            _userInteraction.Wait();
            ExportAsync(fileName);
        }

        private async void ExportAsync(string fileName)
        {
            try
            {
                // Returning here still runs the finally block, so StopWaiting balances the earlier
                // Wait, and no file is created.
                var exportDescriptor = _getExportDescriptor?.Invoke();
                if (exportDescriptor == null)
                {
                    return;
                }
                // FileMode.Create replaces any existing file with the same name, and the using
                // block closes the stream even when the export throws.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
                {
                    await Task.Delay(1); //changed to not block GUI on small data sets
                    // There is no cancellation token and the progress handler ignores the counts.
                    // Export is a plain synchronous call, run on whatever context resumes after
                    // the delay.
                    var exporter = new DataLogExporter(exportDescriptor, fileStream, new DataLogHtmlFormatter(), false, CancellationToken.None, new Progress<int>(progressCount => { }));
                    exporter.Export();
                }
            }
            catch (OutOfMemoryException)
            {
                _userInteraction.InformUser("ToolKit", "Not enough memory to complete the operation. Narrow the timespan and try again.");
            }
            catch (Exception ex)
            {
                _userInteraction.InformUser("ToolKit", "Error exporting to file.\n\n" + ex.Message);
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }
    }
}
