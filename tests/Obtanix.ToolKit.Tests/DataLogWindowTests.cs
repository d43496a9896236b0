/*
 * Tests the data log window's model against real binary log files written into a temporary folder
 * for each test. WriteLog builds each file through BinaryDataLogBuffer. The tests then open those
 * files through MergedDataLog or DataLogOptions and check merged sample order, overlay shifts, the
 * mapping from plots to sources, saving and reopening the options file, and calculated
 * expressions. The constructor creates the folder and Dispose deletes it with everything in it. A
 * shared message list is passed as the report callback, and most tests assert that it stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolOptions;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The data log window's model: data log files merged into a source, sources overlaid, plots
    /// mapped to sources and kept in the options file, and calculated plots over the sources.
    /// </summary>
    public class DataLogWindowTests : IDisposable
    {
        /// <summary>
        /// The device behind the one parameter, Speed, that every log in these tests holds.
        /// </summary>
        private static readonly DeviceName Engine = new DeviceName("Engine");
        /// <summary>
        /// A fixed start time, so expected sample times can be written as offsets from it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 10, 0, 0);

        /// <summary>
        /// The GUID gives each test instance its own folder, so tests running in parallel never
        /// share log or options files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DataLogWindowTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects messages passed to Open, CreateAsync and InitializeAsync; an empty list means
        /// nothing was reported.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        public DataLogWindowTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The delete is recursive because tests leave subfolders and options files beside the
            // logs.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Each access builds a new instance, and the tests compare it with Equal rather than Same,
        /// so value equality is what the assertions rest on.
        /// </summary>
        private static ToolParameterName Speed => new ToolParameterName(Engine, new ParameterName("Speed"));

        /// <summary>
        /// A binary log of Speed, one sample a second from the start: offset, offset + 1, ...
        /// </summary>
        private string WriteLog(string fileName, DateTime start, int count, double offset, bool withDescriptor = true)
        {
            string path = Path.Combine(_folder, fileName);
            using (var buffer = new BinaryDataLogBuffer(path, CancellationToken.None, null, true))
            {
                // A null descriptor writes Speed with no description, which IsStandalone rejects.
                buffer.Add(Speed, withDescriptor ? TestSid.Basic("Speed", TestSid.SpeedAddress, TestSid.Int32) : null);
                for (int i = 0; i < count; i++)
                {
                    // Sample i is at start + i seconds with value offset + i; for count 3 and
                    // offset 100 that gives 100, 101 and 102.
                    buffer.StoreValue(Speed, new ParameterValueSample(start.AddSeconds(i), offset + i));
                }
            }
            return path;
        }

        [Fact]
        public void FilesOfASourceAreReadAsOneLogInTimeOrder()
        {
            // The later file is passed first, so the ordered result shows that Open sorts by time
            // and not by argument order.
            var later = WriteLog("later.wlog", Start.AddMinutes(1), 3, 100);
            var earlier = WriteLog("earlier.wlog", Start, 3, 0);

            var log = new MergedDataLog();
            log.Open(new[] { later, earlier }, CancellationToken.None, _messages.Add, null);

            // The earlier file's 0, 1, 2 come before the later file's 100, 101, 102.
            Assert.Equal(new double[] { 0, 1, 2, 100, 101, 102 }, log.GetAllSamples(Speed).Select(sample => sample.Value));
            Assert.Equal(Start, log.OriginalStartTime);
            // The last sample is the later file's third: one minute plus two seconds after Start.
            Assert.Equal(Start.AddMinutes(1).AddSeconds(2), log.LastUpdateTime);
            // Each file keeps its own buffer even though the samples read as one log.
            Assert.Equal(2, log.DataLogBuffers.Count);
            // Speed appears in both files but yields a single parameter log.
            Assert.Equal(Speed, log.ParameterValueLogs.Single().ToolParameterName);
            var provider = log.GetAllParameterValueSampleProviders(Start, TimeSpan.FromMinutes(5), "Source 1", TimeSpan.Zero, null).Single();
            Assert.Equal("Source 1", provider.DataLogSourceName);
            Assert.Empty(_messages);
            log.Dispose();
        }

        [Fact]
        public void OnlyABinaryLogThatDescribesItsParametersIsStandalone()
        {
            // Both files hold the same samples; only the descriptor passed to Add differs.
            Assert.True(DataLogBase.IsStandalone(WriteLog("described.wlog", Start, 2, 0)));
            Assert.False(DataLogBase.IsStandalone(WriteLog("bare.wlog", Start, 2, 0, withDescriptor: false)));
        }

        [Fact]
        public async Task AnOverlaidSourceStartsWithTheFirstAndShifts()
        {
            var first = WriteLog("first.wlog", Start, 3, 0);
            var second = WriteLog("second.wlog", Start.AddHours(1), 3, 50);
            var reported = new List<OpenDataLogSourceProgressInfo>();
            // Progress<T> would post reports through the synchronization context; calling the list
            // directly means every report is already in it when the awaits return.
            var progress = new SynchronousProgress(reported.Add);

            // The 2 passed here and to OverlayFilesAsync comes back as FileCount in every report.
            var options = await DataLogOptions.CreateAsync(new[] { first }, 2, progress, CancellationToken.None, _messages.Add);
            await options.OverlayFilesAsync(new[] { second }, 2, progress, CancellationToken.None, _messages.Add);

            Assert.Equal(new[] { "Source 1", "Source 2" }, options.Sources.Select(source => source.SourceName));
            Assert.Equal(new[] { "Source 1", "Source 2" }, reported.Select(info => info.DataLogSourceName));
            Assert.All(reported, info => Assert.Equal(2, info.FileCount));
            Assert.True(options.IsOverlayed);
            var overlaid = options.Sources[1];
            Assert.True(overlaid.IsOverlaid);
            // A shift of -1 hour moves the second source's start, at Start + 1 h, back onto Start.
            Assert.Equal(TimeSpan.FromHours(-1), overlaid.OverlayShift);
            options.ShiftDataLogSourceRight(overlaid, 5);
            // The shift moves the source's log; the overlay alignment stays.
            Assert.Equal(TimeSpan.FromHours(-1), overlaid.OverlayShift);
            // The first sample moves from Start + 1 h to Start + 1 h + 5 s: the shift counts
            // seconds and acts on the log, not on OverlayShift.
            Assert.Equal(Start.AddHours(1).AddSeconds(5), overlaid.DataLog.GetAllSamples(Speed).First().Time);
            // Shifting a source counts as an unsaved change.
            Assert.True(options.HasChanges);

            // Removing the only overlaid source leaves the first source as a plain, non-overlaid
            // one.
            options.RemoveDataLogSource(overlaid);
            Assert.False(options.IsOverlayed);
            Assert.False(options.Sources.Single().IsOverlaid);
            options.Dispose();
        }

        [Fact]
        public async Task AMergedFileIsReadIntoTheSource()
        {
            var first = WriteLog("part1.wlog", Start, 2, 0);
            // Ten seconds after the first part, with values 10 and 11.
            var second = WriteLog("part2.wlog", Start.AddSeconds(10), 2, 10);
            var options = await DataLogOptions.CreateAsync(new[] { first }, 1, null, CancellationToken.None, _messages.Add);
            var source = options.Sources.Single();
            var changes = new List<string>();
            // Records each raised property name, so the test can check that FilePaths is
            // announced.
            source.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            // Merging adds to the existing source rather than creating a new one.
            await options.MergeFilesAsync(new[] { second }, source, null, CancellationToken.None, _messages.Add);

            Assert.Equal(new[] { first, second }, source.FilePaths);
            Assert.Equal(new double[] { 0, 1, 10, 11 }, source.DataLog.GetAllSamples(Speed).Select(sample => sample.Value));
            Assert.Contains("FilePaths", changes);

            source.RemoveFiles(new[] { first });
            // After the first part is removed, the log holds only the second part's samples.
            Assert.Equal(new double[] { 10, 11 }, source.DataLog.GetAllSamples(Speed).Select(sample => sample.Value));
            options.Dispose();
        }

        [Fact]
        public async Task OptionsSavedWithAPlotOpenAgainWithThePlotOnItsSourcesLog()
        {
            var path = WriteLog("run.wlog", Start, 3, 0);
            var options = await DataLogOptions.CreateAsync(new[] { path }, 1, null, CancellationToken.None, _messages.Add);
            var source = options.Sources.Single();
            Plot added = null;
            options.PlotAdded += (plot, plotSource) => added = plot;

            // The plot wraps the source's own parameter log, and the assertions below show that
            // the options map it back to that source.
            var speedPlot = new Plot(options.GetNextColor(), source.ParameterValueLogs.Single(), options.EarliestOriginalStartTime, NumberFormat.Auto, true, false, Plot.VerticalAxisPosition.Left);
            options.AddPlot(speedPlot);
            Assert.Same(speedPlot, added);
            Assert.Same(source, options.GetDataLogSource(speedPlot));
            // A second plot on the same parameter log is rejected with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => options.AddPlot(new Plot(options.GetNextColor(), source.ParameterValueLogs.Single(), Start, NumberFormat.Auto, true, false, Plot.VerticalAxisPosition.Left)));
            source.SourceName = "Run";
            options.WindowTitle = "Test run";

            // Given without an extension; Save adds .wdlop.
            string optionsPath = Path.Combine(_folder, "run");
            options.Save(optionsPath);
            // Saving clears HasChanges.
            Assert.False(options.HasChanges);
            Assert.True(File.Exists(optionsPath + ".wdlop"));
            options.Dispose();

            // Reopening takes two steps: OpenAsync reads the options file and checks its file
            // paths, then InitializeAsync opens the sources and rebuilds the plots.
            var read = await DataLogOptions.OpenAsync(optionsPath + ".wdlop");
            Assert.False(read.HasMissingFiles);
            var loaded = await DataLogOptions.InitializeAsync(read, null, CancellationToken.None, _messages.Add, true);
            // On failure, the joined messages become the assertion text.
            Assert.True(_messages.Count == 0, string.Join("; ", _messages));
            Assert.Equal("Test run", loaded.WindowTitle);
            var loadedSource = loaded.Sources.Single();
            Assert.Equal("Run", loadedSource.SourceName);
            var loadedPlot = loaded.Plots.Single();
            // The reloaded plot points at the very log object of the reloaded source.
            Assert.Same(loadedSource.ParameterValueLogs.Single(), loadedPlot.ParameterValueLog);
            Assert.Same(loadedSource, loaded.GetDataLogSource(loadedPlot));
            // Loading does not mark the options as changed.
            Assert.False(loaded.HasChanges);
            Assert.Empty(_messages);
            loaded.Dispose();
        }

        [Fact]
        public async Task AMovedFileIsFoundBesideTheOptionsFileOrReportedMissing()
        {
            var path = WriteLog("moved.wlog", Start, 2, 0);
            var options = await DataLogOptions.CreateAsync(new[] { path }, 1, null, CancellationToken.None, _messages.Add);
            string optionsFolder = Path.Combine(_folder, "elsewhere");
            Directory.CreateDirectory(optionsFolder);
            // The options file is saved in a subfolder while the log stays in the test folder.
            options.Save(Path.Combine(optionsFolder, "moved"));
            options.Dispose();

            // Once the log sits beside the options file, OpenAsync resolves its path to that
            // folder.
            File.Move(path, Path.Combine(optionsFolder, "moved.wlog"));
            var found = await DataLogOptions.OpenAsync(Path.Combine(optionsFolder, "moved.wdlop"));
            Assert.False(found.HasMissingFiles);
            Assert.Equal(Path.Combine(optionsFolder, "moved.wlog"), found.Sources.Single().FilePaths.Single());

            // With the file gone from both places, OpenAsync sets HasMissingFiles instead of
            // throwing.
            File.Delete(Path.Combine(optionsFolder, "moved.wlog"));
            var missing = await DataLogOptions.OpenAsync(Path.Combine(optionsFolder, "moved.wdlop"));
            Assert.True(missing.HasMissingFiles);
        }

        [Fact]
        public async Task ACalculatedExpressionIsEvaluatedOverASource()
        {
            // Offset 1 gives Speed values 1, 2 and 3, so x1 * 2 yields 2, 4 and 6.
            var path = WriteLog("calc.wlog", Start, 3, 1);
            var options = await DataLogOptions.CreateAsync(new[] { path }, 1, null, CancellationToken.None, _messages.Add);
            var expression = new ExpressionEvaluator { Expression = "x1 * 2" };
            // x1 reads Speed from the source named Source 1, the name CreateAsync gives the first
            // source.
            expression.ParameterVariables.Add(new ParameterVariable("x1", Speed) { DataLogSourceName = "Source 1" });
            var changes = new List<string>();
            expression.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            // Initialize binds the variables to these sources and validates, which raises an
            // IsValid change.
            expression.Initialize(options.Sources);

            Assert.True(expression.IsValid, expression.ValidationMessage);
            Assert.Contains("IsValid", changes);
            var samples = expression.Evaluate().ToList();
            Assert.Equal(new double[] { 2, 4, 6 }, samples.Select(sample => sample.Value));
            Assert.Equal(Start, samples[0].Time);
            // The expression reports the source that its variable reads from.
            Assert.Equal("Source 1", expression.DataLogSourceName);

            // An incomplete expression fails validation and evaluates to no samples.
            expression.Expression = "x1 +";
            expression.Validate();
            Assert.False(expression.IsValid);
            Assert.Empty(expression.Evaluate());

            expression.Expression = "x2 * 2";
            // A source name that matches no source is named in the validation message.
            expression.ParameterVariables[0].DataLogSourceName = "Source 9";
            expression.Validate();
            Assert.Contains("Source 9", expression.ValidationMessage);
            options.Dispose();
        }

        [Fact]
        public async Task OptionsSavedWithACalculatedPlotOpenAgainWithItsExpressionOverTheSource()
        {
            var path = WriteLog("double.wlog", Start, 3, 1);
            var options = await DataLogOptions.CreateAsync(new[] { path }, 1, null, CancellationToken.None, _messages.Add);
            var expression = new ExpressionEvaluator { Expression = "x1 * 2" };
            expression.ParameterVariables.Add(new ParameterVariable("x1", Speed) { DataLogSourceName = "Source 1" });
            // The calculated parameter has an empty device name; the reloaded plot must match this
            // exact name.
            var name = new ToolParameterName(new DeviceName(string.Empty), new ParameterName(new[] { "Calc.1" }));
            // The label and the expression must both survive saving and reopening the options
            // file.
            var log = new CalculatedParameterValueLog(name, new LocalizedString("Double speed")) { ExpressionEvaluator = expression };
            options.AddPlot(new Plot(options.GetNextColor(), log, options.EarliestOriginalStartTime, NumberFormat.Auto, true, false, Plot.VerticalAxisPosition.Left));
            options.Save(Path.Combine(_folder, "double"));
            options.Dispose();

            var read = await DataLogOptions.OpenAsync(Path.Combine(_folder, "double.wdlop"));
            var loaded = await DataLogOptions.InitializeAsync(read, null, CancellationToken.None, _messages.Add, true);
            var plot = loaded.Plots.Single();
            Assert.Equal(name, plot.ToolParameterName);
            Assert.Equal("Double speed", plot.Label.DefaultText);
            var evaluator = ((CalculatedParameterValueLog)plot.ParameterValueLog).ExpressionEvaluator;
            // After InitializeAsync the variable evaluates again without a separate call to
            // Initialize.
            Assert.Equal(Speed, evaluator.ParameterVariables.Single().ParameterName);
            Assert.True(evaluator.IsValid, evaluator.ValidationMessage);
            Assert.Equal(new double[] { 2, 4, 6 }, evaluator.Evaluate().Select(sample => sample.Value));
            Assert.Empty(_messages);
            loaded.Dispose();
        }

        /// <summary>
        /// Runs the given action inside Report itself, on the reporting thread, with no
        /// synchronization context involved.
        /// </summary>
        private class SynchronousProgress : IProgress<OpenDataLogSourceProgressInfo>
        {
            private readonly Action<OpenDataLogSourceProgressInfo> _report;

            public SynchronousProgress(Action<OpenDataLogSourceProgressInfo> report)
            {
                _report = report;
            }

            public void Report(OpenDataLogSourceProgressInfo value) => _report(value);
        }
    }
}
