using System;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using System.IO;
using Obtanix.ToolKit;
using System.Threading.Tasks;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// Runs the HTML export of logged data ranges; the range source is a delegate so the ranges are
    /// read fresh on each check and each export.
    /// </summary>
    public class ExportDataLogViewModel
    {
        private Func<ExportRange[]> _getExportRanges;
        private IUserInteraction _userInteraction;

        public ExportDataLogViewModel(Func<ExportRange[]> getExportRanges, IUserInteraction userInteraction)
        {
            _getExportRanges = getExportRanges;
            _userInteraction = userInteraction;
        }

        internal void Dispose()
        {
            _getExportRanges = null;
        }

        /// <summary>
        /// False after Dispose, when the delegate returns null, or when any range lacks a provider
        /// or disallows export. An empty range array yields true.
        /// </summary>
        public bool CanExport()
        {
            if (_getExportRanges == null
                || _getExportRanges() == null)
                return false;

            foreach (ExportRange exportRange in _getExportRanges())
            {
                if (exportRange.ExportInformationProvider == null || !exportRange.ExportInformationProvider.ExportAllowed)
                    return false;
            }
           return true;
        }

        public void Export()
        {
            string fileName;
            if (!_userInteraction.PromptToSaveHTMLFile(out fileName, string.Empty))
                return;

            // Wait is always balanced by StopWaiting in the finally block of ExportAsync.
            _userInteraction.Wait();
            ExportAsync(fileName);
        }

        private async void ExportAsync(string fileName)
        {
            try
            {
                // FileMode.Create truncates an existing file, so a failed export can leave a
                // partial or empty file behind.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
                {
                    // The yield lets Export return and the UI repaint before the synchronous write
                    // starts; the write itself still runs on the calling context.
                    await Task.Delay(1); //changed to not block GUI on small data sets
                    DataLogHtmlFormatter htmlFormatter = new DataLogHtmlFormatter();
                    htmlFormatter.WriteHTMLPlotData(fileStream, _getExportRanges());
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
