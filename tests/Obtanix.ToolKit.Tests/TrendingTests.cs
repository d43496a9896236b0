/*
 * Connects a test session over a test SID and wraps it in a parameter document. Parameter value
 * logs and calculated logs are then driven through a registry and a polling provider into binary
 * files or in-memory buffers. Binary logs are exported to CSV, and CSV logs are opened in several
 * layouts. The constructor swaps the process-wide synchronization context for a PumpContext. Tests
 * store values on the TestDevice, make the document available, and pump that context until the
 * expected sample has been logged. The xUnit collection keeps these tests from running alongside
 * others that set the same context. Dispose stops polling, clears the context and deletes the
 * temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;
using Obtanix.ToolKit.Tool.Trending.Export;
using Obtanix.ToolKit.Tool.Trending.TextDataLog;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Data logging: parameter values logged from a parameter document into a binary log file or
    /// memory, a log exported to CSV, and a CSV data log opened.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class TrendingTests : IDisposable
    {
        /// <summary>
        /// Every ToolParameterName built here uses this device, and so does the document's
        /// device-to-SID map.
        /// </summary>
        private static readonly DeviceName Engine = new DeviceName("Engine");
        /// <summary>
        /// The time of the first sample in the binary logs. The export ranges and the expected CSV
        /// timestamps are offsets from it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 1, 10, 0, 0);

        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
        private readonly TestSession _session;
        private readonly ParameterDocument _document;
        private readonly ParameterDocumentUserRegistry _registry = new ParameterDocumentUserRegistry();
        private readonly ParameterPollingGroupProvider _polling = new ParameterPollingGroupProvider();
        /// <summary>
        /// One folder per test instance, removed recursively in Dispose, so every log and CSV
        /// written here goes with it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TrendingTests-" + Guid.NewGuid().ToString("N"));

        public TrendingTests()
        {
            // The provider is a process-wide singleton. It is set before the session is built and
            // set back to null in Dispose, so other test classes are not left with this pump.
            SynchronizationContextProvider.Singleton.Context = _context;
            _session = new TestSession(_device, TestSid.Create());
            _session.Connect();
            // The map ties the Engine device to the session's SID, so names built with Name()
            // resolve against this document.
            _document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(Engine, _session.SidDocument), _session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Polling stops before the context is cleared.
            _polling.Dispose();
            SynchronizationContextProvider.Singleton.Context = null;
            Directory.Delete(_folder, true);
        }

        private ToolParameterName Name(string parameter) => new ToolParameterName(Engine, new ParameterName(parameter));

        private ParameterValueLog Log(string parameter)
        {
            // The cast requires the SID entry to be a ParameterDescriptor. The log keeps it along
            // with a null localized enumeration.
            var descriptor = (ParameterDescriptor)_session.SidDocument.ParameterDescriptors[new ParameterName(parameter)];
            return new ParameterValueLog(Name(parameter), new LocalizedString(parameter), new LocalizedString(string.Empty), descriptor, LocalizedEnumeration.NullLocalizedEnumeration);
        }

        [Fact]
        public void ParameterValueLogWritesPolledValuesToABinaryLogFileThatOpensAgain()
        {
            string path = Path.Combine(_folder, "speed.log");
            // FileNameProvider decides where the buffer writes. Per the assertion below, these
            // arguments give a file-backed BinaryDataLogBuffer, and any error reported to it fails
            // the test.
            var provider = new DataLogBufferProvider(false) { FileNameProvider = () => path };
            var buffer = provider.CreateDataLogBuffer(true, true, CancellationToken.None, e => Assert.Fail(e.Message), null);
            Assert.IsType<BinaryDataLogBuffer>(buffer);

            var log = Log("Speed");
            var logged = new List<double>();
            log.ValueLogged += sample => logged.Add(sample.Value);
            log.SetDataLogBuffer(buffer);
            log.Register(_registry, () => _polling);
            // The value is stored before the document becomes available, so the first poll already
            // reads 7.
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("7"));
            // Availability is what moves the log from registration to Enabled and starts polling.
            _registry.ParametersAvailable(_document);
            Assert.Equal(ParameterValueLog.ParameterValueLogState.Enabled, log.State);
            // PumpUntil returns true only once the condition holds, so a timeout fails the
            // assertion.
            Assert.True(_context.PumpUntil(() => logged.Contains(7)));

            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("9"));
            Assert.True(_context.PumpUntil(() => logged.Contains(9)));
            // The document going away leaves a gap (NaN) in the log.
            _registry.ParametersUnavailable(_document);
            Assert.Equal(ParameterValueLog.ParameterValueLogState.Disabled, log.State);
            // The writing buffer is disposed before the same path is reopened read-only.
            buffer.Dispose();

            using (var reopened = provider.OpenReadOnlyDataLogBuffer(path, CancellationToken.None, null))
            {
                var descriptor = reopened.DataLogParameterDescriptors.Single();
                Assert.Equal(Name("Speed"), descriptor.Name);
                Assert.Equal("Speed", descriptor.Label);
                var values = reopened.GetAllSamples(Name("Speed")).Select(sample => sample.Value).ToList();
                // The reopened series must equal, in order, everything ValueLogged reported,
                // including the trailing NaN gap. Repeated polls of one value are allowed, which
                // is why the next check uses Distinct.
                Assert.Equal(logged, values);
                Assert.Equal(new double[] { 7, 9 }, values.Where(v => !double.IsNaN(v)).Distinct());
                Assert.True(double.IsNaN(values.Last()));
                // A buffer opened read-only refuses new samples.
                Assert.Throws<NotSupportedException>(() => reopened.StoreValue(Name("Speed"), new ParameterValueSample(DateTime.Now, 1)));
            }

            // A zero index location (a flush that did not finish): the blocks are found by walking them.
            string unfinished = Path.Combine(_folder, "unfinished.log");
            var bytes = File.ReadAllBytes(path);
            Array.Clear(bytes, 0, 8);
            // The damaged bytes go to a separate file, so the original log is left as written.
            File.WriteAllBytes(unfinished, bytes);
            using (var recovered = provider.OpenReadOnlyDataLogBuffer(unfinished, CancellationToken.None, null))
            {
                Assert.Equal(logged, recovered.GetAllSamples(Name("Speed")).Select(sample => sample.Value));
            }
            // With only the first 40 bytes kept and the index still zeroed, walking finds nothing
            // usable, and opening fails with the message checked below.
            File.WriteAllBytes(unfinished, bytes.Take(40).ToArray());
            var partial = Assert.ThrowsAny<Exception>(() => provider.OpenReadOnlyDataLogBuffer(unfinished, CancellationToken.None, null));
            Assert.Equal("DataLog file did not get closed properly", partial.Message);
        }

        [Fact]
        public void LogOfAMissingOrReadRestrictedParameterLogsNothing()
        {
            // These arguments give a memory buffer without a file, as FilePath being null shows in
            // the next test. No error callback is passed.
            var buffer = new DataLogBufferProvider(false).CreateDataLogBuffer(false, false, CancellationToken.None, null, 100);
            // With a null descriptor for a name the SID lacks, the log ends in the Error state
            // instead of being polled.
            var missing = new ParameterValueLog(Name("NoSuchParameter"), new LocalizedString("x"), new LocalizedString(string.Empty), null, LocalizedEnumeration.NullLocalizedEnumeration);
            var secret = Log("Secret");
            // Authorization is lowered before the document becomes available, so Secret is
            // classified NotAuthorized and never polled, even though its address holds a value.
            _session.AuthorizedLevel = 0;
            foreach (var log in new[] { missing, secret })
            {
                log.SetDataLogBuffer(buffer);
                log.Register(_registry, () => _polling);
            }
            _device.Store(TestSid.SecretAddress, TestSid.Int32, new TextValue("5"));

            _registry.ParametersAvailable(_document);
            // The condition is never true, so the context is pumped until the 300 limit, giving
            // any stray poll time to log before the emptiness checks. The false result is ignored.
            _context.PumpUntil(() => false, 300);

            Assert.Equal(ParameterValueLog.ParameterValueLogState.Error, missing.State);
            Assert.Equal(ParameterValueLog.ParameterValueLogState.NotAuthorized, secret.State);
            Assert.Empty(buffer.GetAllSamples(Name("Secret")));
        }

        [Fact]
        public void CalculatedLogLogsItsExpressionOverTheInputParameters()
        {
            var buffer = new DataLogBufferProvider(false).CreateDataLogBuffer(false, false, CancellationToken.None, null, 100);
            Assert.Null(buffer.FilePath);
            // Worked values: speed 5 and limit 30 give 5 * 2 + Max(30, 10) = 40; speed 6 then
            // gives 12 + 30 = 42.
            var log = new CalculatedParameterValueLog(Name("Power"), new LocalizedString("Power"))
            {
                ExpressionEvaluator = new ExpressionEvaluator("speed * 2 + Max(limit, 10)",
                    new[] { new ParameterVariable("speed", Name("Speed")), new ParameterVariable("limit", Name("Limit")) })
            };
            var logged = new List<double>();
            log.ValueLogged += sample => logged.Add(sample.Value);
            log.SetDataLogBuffer(buffer);
            log.Register(_registry, () => _polling);
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("5"));
            _device.Store(TestSid.LimitAddress, TestSid.Int32, new TextValue("30"));

            _registry.ParametersAvailable(_document);
            Assert.True(_context.PumpUntil(() => logged.Contains(40)));
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("6"));
            Assert.True(_context.PumpUntil(() => logged.Contains(42)));
            Assert.Equal(typeof(double), log.ValueDataType);
            // The result is kept in the calculated log's own series, not in an input's.
            Assert.Contains(42.0, buffer.GetAllSamples(Name("Power")).Select(sample => sample.Value));
            // The inputs are only read. Nothing is logged under Speed, because only the calculated
            // log writes to this buffer.
            Assert.Empty(buffer.GetAllSamples(Name("Speed")));

            log.ExpressionEvaluator.Expression = "speed > 5";
            // ValueDataType follows the expression, and a comparison changes it from double to
            // bool.
            Assert.Equal(typeof(bool), log.ValueDataType);
            log.ExpressionEvaluator.Expression = "speed +";
            // An incomplete expression evaluates to NaN instead of throwing.
            Assert.True(double.IsNaN(log.ExpressionEvaluator.Evaluate(log.ExpressionEvaluator.ParameterVariables[0])));
            // Deactivate undoes Register with the same polling provider and registry.
            log.Deactivate(_polling, _registry);
        }

        [Fact]
        public void CalculatedLogWithAMissingInputIsInErrorAndLogsNothing()
        {
            var buffer = new DataLogBufferProvider(false).CreateDataLogBuffer(false, false, CancellationToken.None, null, 100);
            // One input names a parameter the SID lacks, which is enough to put the whole log in
            // Error, even though speed has a value.
            var log = new CalculatedParameterValueLog(Name("Sum"), new LocalizedString("Sum"))
            {
                ExpressionEvaluator = new ExpressionEvaluator("speed + other",
                    new[] { new ParameterVariable("speed", Name("Speed")), new ParameterVariable("other", Name("NoSuchParameter")) })
            };
            log.SetDataLogBuffer(buffer);
            log.Register(_registry, () => _polling);
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("5"));

            _registry.ParametersAvailable(_document);
            _context.PumpUntil(() => false, 300);

            Assert.Equal(ParameterValueLog.ParameterValueLogState.Error, log.State);
            Assert.Empty(buffer.GetAllSamples(Name("Sum")));
        }

        [Fact]
        public void BinaryLogExportsToCsvThatOpensWithTheSameSamples()
        {
            string logPath = Path.Combine(_folder, "run.log");
            // The true flag opens the file for writing and the false flag below reopens it for
            // reading.
            using (var buffer = new BinaryDataLogBuffer(logPath, CancellationToken.None, null, true))
            {
                // Only Speed is added with a SID descriptor; Temp is stored without Add. In the
                // CSV header, Speed comes out as Integer and Temp as Analog.
                buffer.Add(Name("Speed"), (ParameterDescriptor)_session.SidDocument.ParameterDescriptors[new ParameterName("Speed")]);
                // Two samples beyond one block's capacity, so the written data spans more than one
                // block.
                for (int i = 0; i < BinaryDataLogBuffer.SamplesPerBlock + 2; i++)
                {
                    buffer.StoreValue(Name("Speed"), new ParameterValueSample(Start.AddSeconds(i), i));
                    if (i % 2 == 0)
                    {
                        // Temp is stored only on even seconds, at i / 4. For example, 664 gives
                        // 166, 666 gives 166.5 and 668 gives 167. On the odd rows the export
                        // repeats the previous value, so 665 shows 166.
                        buffer.StoreValue(Name("Temp"), new ParameterValueSample(Start.AddSeconds(i), i / 4.0));
                    }
                }
            }

            string csvPath = Path.Combine(_folder, "run.csv");
            using (var log = new BinaryDataLogBuffer(logPath, CancellationToken.None, null, false))
            using (var stream = new FileStream(csvPath, FileMode.Create))
            {
                Assert.Equal(Start, log.OriginalStartTime);
                // The thousandth sample (Speed at 666 s) closed the first block, so the range
                // reads both parameters across two blocks.
                var from = Start.AddSeconds(664);
                var duration = TimeSpan.FromSeconds(4);
                var exportDescriptor = new ExportDescriptor(from, duration, 0f,
                    log.GetParameterValueSampleProviders(from, duration, null, TimeSpan.Zero, null, null), false, true, true);
                // Starting at -1 proves that Report actually ran.
                int progress = -1;
                new DataLogExporter(exportDescriptor, stream, new DataLogCsvFormatter(), true, CancellationToken.None, new SynchronousProgress(count => progress = count)).Export();
                Assert.Equal(10, progress);
            }

            // Row one holds the column names, row two their types, and then one row per second
            // with date-time stamps.
            var lines = File.ReadAllLines(csvPath);
            Assert.Equal(new[]
            {
                "TimeStamp,Speed,Temp",
                "DateTime,Integer,Analog",
                "2024-03-01 10:11:04,664,166",
                "2024-03-01 10:11:05,665,166",
                "2024-03-01 10:11:06,666,166.5",
                "2024-03-01 10:11:07,667,166.5",
                "2024-03-01 10:11:08,668,167"
            }, lines);

            var messages = new List<string>();
            // CSV notices go into messages, which must stay empty for a file this exporter wrote.
            using (var csvLog = new CsvDataLogProvider().OpenReadOnlyDataLogBuffer(csvPath, CancellationToken.None, messages.Add))
            {
                var names = csvLog.DataLogParameterDescriptors.Select(descriptor => descriptor.Name.ParameterName.DisplayName).ToList();
                Assert.Equal(new[] { "Speed", "Temp" }, names);
                Assert.True(csvLog.IsDateTimeStampedData);
                Assert.Equal(Start.AddSeconds(664), csvLog.OriginalStartTime);
                // Parameters read from a CSV use an empty device name, not Engine.
                var temp = csvLog.GetAllSamples(new ToolParameterName(new DeviceName(string.Empty), new ParameterName("Temp"))).ToList();
                // Temp now has a sample on every row, odd seconds included, because the CSV holds
                // the carried-forward values as real samples.
                Assert.Equal(Enumerable.Range(664, 5).Select(i => Start.AddSeconds(i)), temp.Select(sample => sample.Time));
                Assert.Equal(new[] { 166, 166, 166.5, 166.5, 167 }, temp.Select(sample => sample.Value));
            }
            Assert.Empty(messages);
        }

        [Fact]
        public void ExportWithoutACommonTimeColumnGoesOnAfterTheFirstParameterEndsInAnyCulture()
        {
            string logPath = Path.Combine(_folder, "short.log");
            using (var buffer = new BinaryDataLogBuffer(logPath, CancellationToken.None, null, true))
            {
                buffer.Add(Name("Speed"), (ParameterDescriptor)_session.SidDocument.ParameterDescriptors[new ParameterName("Speed")]);
                buffer.StoreValue(Name("Speed"), new ParameterValueSample(Start, 1));
                buffer.StoreValue(Name("Temp"), new ParameterValueSample(Start, 2));
                // Speed has a single sample at Start, while Temp continues to 1.5 s, past Speed's
                // end.
                buffer.StoreValue(Name("Temp"), new ParameterValueSample(Start.AddSeconds(1.5), 3));
            }

            string csvPath = Path.Combine(_folder, "short.csv");
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-bound writer would turn
            // 1.5 into 1,5 and clash with the CSV field separator.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var log = new BinaryDataLogBuffer(logPath, CancellationToken.None, null, false))
                using (var stream = new FileStream(csvPath, FileMode.Create))
                {
                    var duration = TimeSpan.FromSeconds(2);
                    var exportDescriptor = new ExportDescriptor(Start, duration, 0f,
                        log.GetParameterValueSampleProviders(Start, duration, null, TimeSpan.Zero, null, null), false, false, false);
                    new DataLogExporter(exportDescriptor, stream, new DataLogCsvFormatter(), false, CancellationToken.None, new SynchronousProgress(count => { })).Export();
                }
            }
            finally
            {
                // The culture is restored in finally, so a failing export cannot leave de-DE set
                // for later tests.
                CultureInfo.CurrentCulture = culture;
            }
            // The last row is at 1.5 s with a period as separator, Speed's column left empty after
            // its only sample, and Temp at 3.
            Assert.Equal("1.5,,3", File.ReadAllLines(csvPath).Last());
        }

        [Fact]
        public void CsvDataLogSecondsAreReadTheSameInACommaDecimalCulture()
        {
            string path = Path.Combine(_folder, "comma.csv");
            // The second row is a types row, and the times are seconds.
            File.WriteAllLines(path, new[] { "Time,Pressure", "Seconds,Analog", "0,1", "0.5,2" });
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var log = new CsvDataLogProvider().OpenReadOnlyDataLogBuffer(path, CancellationToken.None, _ => { }))
                {
                    var name = log.DataLogParameterDescriptors.Single().Name;
                    // Times are offsets from DataLogMinDate, and 0.5 must be read as half a second
                    // despite the comma-decimal culture.
                    Assert.Equal(new[] { 0.0, 0.5 }, log.GetAllSamples(name).Select(sample => (sample.Time - DataLogBuffer.DataLogMinDate).TotalSeconds));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CsvDataLogWithSecondsAndRepeatedColumnsOpens()
        {
            string path = Path.Combine(_folder, "bench.csv");
            // The second row is the count form rather than a types row. Times are plain seconds,
            // so the log is not date-time stamped.
            File.WriteAllLines(path, new[]
            {
                "Time,Pressure,Pressure,Valve",
                "3,,,",
                "0,1.5,10,1",
                "0.5,2.5,20,0",
                "1,3.5,30,1"
            });
            var messages = new List<string>();
            using (var log = new CsvDataLogProvider().OpenReadOnlyDataLogBuffer(path, CancellationToken.None, messages.Add))
            {
                var names = log.DataLogParameterDescriptors.Select(descriptor => descriptor.Name).ToList();
                // The repeated Pressure column keeps its data under a ~1 suffix instead of being
                // dropped, and a message reports the duplicate.
                Assert.Equal(new[] { "Pressure", "Pressure~1", "Valve" }, names.Select(name => name.ParameterName.DisplayName));
                Assert.False(log.IsDateTimeStampedData);
                Assert.Contains(messages, message => message.Contains("Duplicate parameter names"));

                var second = log.GetAllSamples(names[1]).ToList();
                Assert.Equal(new[] { 0.0, 0.5, 1.0 }, second.Select(sample => (sample.Time - DataLogBuffer.DataLogMinDate).TotalSeconds));
                Assert.Equal(new[] { 10.0, 20, 30 }, second.Select(sample => sample.Value));

                // A requested name the log lacks is dropped without error, so only Valve gets a
                // provider.
                var providers = log.GetParameterValueSampleProviders(DataLogBuffer.DataLogMinDate, TimeSpan.FromSeconds(10), "bench", TimeSpan.Zero,
                    new[] { names[2], new ToolParameterName(names[2].DeviceName, new ParameterName("Missing")) }, null);
                Assert.Equal("Valve", providers.Single().DataLogParameterDescriptor.Name.ParameterName.DisplayName);
                // Asking for samples of an unknown name returns an empty sequence instead of
                // throwing.
                Assert.Empty(log.GetAllSamples(new ToolParameterName(names[2].DeviceName, new ParameterName("Missing"))));
            }
        }

        [Fact]
        public void CsvWithoutCountOrTypesRowIsReportedAndGivesNoParameters()
        {
            string path = Path.Combine(_folder, "bad.csv");
            // The second row is neither a count row nor a types row, so the file is refused as a
            // whole.
            File.WriteAllLines(path, new[] { "Time,Pressure", "first,second", "0,1" });
            var messages = new List<string>();
            using (var log = new CsvDataLogProvider().OpenReadOnlyDataLogBuffer(path, CancellationToken.None, messages.Add))
            {
                Assert.Empty(log.DataLogParameterDescriptors);
            }
            // Exactly one message is reported, and it names the format problem.
            Assert.Contains("Unrecognized format", Assert.Single(messages));
        }

        /// <summary>Reports at once; Progress&lt;T&gt; posts to the synchronization context.</summary>
        private sealed class SynchronousProgress : IProgress<int>
        {
            private readonly Action<int> _report;

            public SynchronousProgress(Action<int> report)
            {
                _report = report;
            }

            /// <summary>
            /// Called on the exporter's own thread, so the value is already stored when Export
            /// returns and can be asserted straight away.
            /// </summary>
            public void Report(int value) => _report(value);
        }
    }
}
