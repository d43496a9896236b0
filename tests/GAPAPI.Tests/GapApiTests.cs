using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace GAPAPI.Tests
{
    /// <summary>
    /// Runs the client against the GAP4 stand-in (stubs/GAP4) over the GAPAPI-&lt;pid&gt; pipe.
    /// The tests of one class run one after another, so each stand-in has one client at a time.
    /// </summary>
    public class GapApiTests : IDisposable
    {
        private const int ConnectionTimeoutMs = 30000; // generous for a busy machine; the waits end as GAP answers

        private static readonly string Gap4Program = typeof(GapApiTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(attribute => attribute.Key == "Gap4Program").Value;

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "GapApiTests-" + Guid.NewGuid().ToString("N"));
        private Task<string> _gapOutput; // GAP's console, read to its end so that GAP can go on writing to it
        private readonly int[] _gapProcessesBefore = Process.GetProcessesByName("GAP4").Select(process => process.Id).ToArray();

        public GapApiTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Ends only the GAP4 processes that this test started.
            foreach (var process in Process.GetProcessesByName("GAP4").Where(process => !_gapProcessesBefore.Contains(process.Id)))
            {
                try { process.Kill(); }
                catch (InvalidOperationException) { } // it closed by itself meanwhile
            }
            Directory.Delete(_folder, true);
        }

        [Fact(Timeout = 120000)]
        public async Task LaunchesGapWithTheProjectAndClosesIt()
        {
            var projectFile = WriteProject("Launch.GAP4");
            var client = await new GAPAPIClientFactory(Gap4Program).CreateClientNewAsync(projectFile, 10000, ConnectionTimeoutMs, null);
            var closed = new TaskCompletionSource<bool>();
            client.Closed += () => closed.TrySetResult(true);

            Assert.Equal(projectFile, (await client.GetProjectFileNameAsync()).Value);
            Assert.Equal(ResultCode.SUCCESS, (await client.CloseAsync()).ResultCode);
            Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(ConnectionTimeoutMs)));
        }

        [Fact(Timeout = 120000)]
        public async Task AttachesToTheRunningGapThatHasTheProjectOpen()
        {
            var projectFile = WriteProject("Attach.GAP4");
            StartGap(projectFile);
            var factory = new GAPAPIClientFactory(Gap4Program);

            Assert.Null(await factory.CreateClientExistingAsync(Path.Combine(_folder, "Other.GAP4"), ConnectionTimeoutMs, null));
            using (var client = await factory.CreateClientExistingAsync(projectFile, ConnectionTimeoutMs, null))
            {
                // The walk that 009's GapApi makes from an event input back to its source.
                var input = await client.GetInputValueAsync("A01.TRIP_LATCH.IN_1");
                Assert.Equal(("A01.TRIP_NAME.OUT", true), (input.Value, input.HasInvertBubble));
                var block = await client.GetBlockNameAsync(input.Value);
                Assert.Equal("A01.TRIP_NAME", block.Value);
                Assert.Equal("NAME", (await client.GetBlockPropertiesAsync(block.Value)).Value.Type);
                Assert.Equal(new[] { "A01.TRIP_NAME.IN" }, (await client.GetBlockInputFieldsAsync(block.Value)).Value);
                Assert.Equal(ResultCode.SUCCESS, (await client.GoToFieldAsync("A01.TRIP_NAME.IN", false)).ResultCode);
            }
        }

        [Fact(Timeout = 120000)]
        public async Task AServiceDisposedWhileWaitingForAClientClosesItsPipe()
        {
            var service = new GAPAPIService();
            service.Start();
            await Task.Delay(1000); // the service opens its pipe and waits for a client
            service.Dispose();

            using (var client = new NamedPipeClientStream(".", $"GAPAPI-{Process.GetCurrentProcess().Id}", PipeDirection.InOut))
            {
                Assert.Throws<TimeoutException>(() => client.Connect(1000));
            }
        }

        private string WriteProject(string name)
        {
            var fileName = Path.Combine(_folder, name);
            File.WriteAllLines(fileName, new[]
            {
                "block A01.TRIP_LATCH LATCH1",
                "input IN_1 !A01.TRIP_NAME.OUT",
                "output OUT",
                "block A01.TRIP_NAME NAME",
                "input IN A01.OVERSPEED.OUT",
                "output OUT",
            });
            return fileName;
        }

        /// <summary>
        /// Starts GAP as a user would and waits until it has loaded the project.
        /// </summary>
        private void StartGap(string projectFile)
        {
            var process = Process.Start(new ProcessStartInfo(Gap4Program, "\"" + projectFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            while (!process.StandardOutput.ReadLine().StartsWith("Loaded"))
            {
            }
            _gapOutput = process.StandardOutput.ReadToEndAsync();
        }
    }
}
