/*
 * Exports the span of time the trend chart currently shows to an HTML file the user picks. Export
 * asks for the file name, starts the wait indicator and hands off to ExportAsync. ExportAsync
 * builds an export descriptor from the chart's horizontal range and time span, then writes the
 * data log through an HTML formatter into the file. It reports any failure to the user. The wait
 * started in Export is ended in the finally block around the file writing, so the two calls must
 * stay paired.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.Export;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System.Windows.Controls.Primitives;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.Utility;
using ActiproSoftware.Windows.Controls.Grids;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class OldTrendChartViewModel : TrendChartViewModel
    {
        /// <summary>
        /// Kept from the constructor argument so Export and ExportAsync can prompt for the file,
        /// show and end the wait indicator, and report errors.
        /// </summary>
        private IUserInteraction _userInteraction;

        public OldTrendChartViewModel(TrendChartDescriptor descriptor, IUserInteraction userInteraction, IServiceProvider serviceProvider, TrendType trendType, bool isDesigning = false)
            : base(descriptor, userInteraction, serviceProvider, trendType, isDesigning)
        {
            _userInteraction = userInteraction;
        }

        public override void Export()
        {
            // A false result from the save prompt ends the export with no file created and no wait
            // indicator shown.
            if (_userInteraction.PromptToSaveHTMLFile(out string fileName, String.Empty) == false)
            {
                return;
            }

            _userInteraction.Wait();
            // ExportAsync is not awaited: Export returns once ExportAsync reaches its first await,
            // and the rest of the export finishes later while the wait indicator stays up.
            ExportAsync(fileName);
        }

        /// <summary>
        /// Exports the async.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private async void ExportAsync(string fileName)
        {
            // The exported window starts at the left edge of the visible range and runs for the
            // chart's time span; for a range starting at 10:00:00 with a five-minute span, samples
            // from 10:00:00 to 10:05:00 are requested.
            DateTime timeSpanStart = ChartViewModel.HorizontalRange.Min;
            DateTime timeSpanEnd = timeSpanStart + ChartViewModel.TimeSpan;

            ExportDescriptor exportDescriptor = new ExportDescriptor(timeSpanStart,
                                                                     ChartViewModel.TimeSpan,
                                                                     0.0f,
                                                                     GetChartedParameterValueSampleProviders(timeSpanStart, timeSpanEnd, false),
                                                                     false,
                                                                     true,
                                                                     false);

            // FileMode.Create truncates an existing file; it is opened inside the try, so an
            // error opening it is reported like any other export error.
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    // The file is already open at this point; yielding here lets Export return to
                    // its caller before the exporter's work runs, and the remainder resumes on the
                    // captured synchronization context.
                    await Task.Delay(1);
                    // The exporter writes into the open stream. Its cancellation token comes from
                    // a source nothing else holds and its progress callback does nothing, so the
                    // export runs until it completes or throws.
                    DataLogExporter exporter = new DataLogExporter(exportDescriptor, stream, new DataLogHtmlFormatter(), false, new CancellationTokenSource().Token, new Progress<int>(progressCount => { }));
                    exporter.Export();
                }
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is caught ahead of the general handler, since C# requires the more
                // specific catch first; it gets its own advice to narrow the time span.
                _userInteraction.InformUser("ToolKit", "Not enough memory to complete the operation. Narrow the timespan and try again.");
            }
            catch(Exception ex)
            {
                _userInteraction.InformUser("ToolKit", "Error exporting to file.\n\n" + ex.Message);
            }
            finally
            {
                // Ends the wait begun in Export, whether the file was written or an error was
                // reported.
                _userInteraction.StopWaiting();
            }
        }
    }
}
