using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Moq;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf;
using Xunit;

namespace ToolKit.Tests
{
    /// <summary>
    /// Go to GAP (the data grid's and the settings tree's, and the plot legend's Retrieve Signal):
    /// the application's GAP link reaches the GAP4 stand-in that has the project chosen open, over
    /// its pipe, and selects the field of the parameter.
    /// </summary>
    public class GapTests : IDisposable
    {
        private static readonly string Gap4Program = typeof(GapTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(attribute => attribute.Key == "Gap4Program").Value;

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "GapTests-" + Guid.NewGuid().ToString("N"));
        private Process _gap;

        public GapTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            if (_gap != null && !_gap.HasExited)
            {
                _gap.Kill();
            }
            Directory.Delete(_folder, true);
        }

        [Fact(Timeout = 60000)]
        public async Task TheFieldOfAParameterIsSelectedInTheGapThatHasTheProjectChosenOpen()
        {
            // GAP is installed where the application looks for it.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", _folder);
            Directory.CreateDirectory(Path.Combine(_folder, "Obtanix", "GAP4"));
            File.WriteAllText(Path.Combine(_folder, "Obtanix", "GAP4", "GAP4.exe"), string.Empty);
            string project = Path.Combine(_folder, "Pump.GAP4");
            File.WriteAllLines(project, new[] { "block A01.TRIP_NAME NAME", "input IN A01.OVERSPEED.OUT", "output OUT" });
            _gap = Process.Start(new ProcessStartInfo(Gap4Program, "\"" + project + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("Loaded", await _gap.StandardOutput.ReadLineAsync());
            var userInteraction = new Mock<IUserInteraction>();
            userInteraction.Setup(ui => ui.PromptForGapFile(out project)).Returns(true);

            var gapApiService = new GapApiService();
            Assert.True(gapApiService.IsAvailable);
            gapApiService.GoToField("A01.TRIP_NAME.IN", userInteraction.Object);

            Assert.Equal("GAP brought to the front", await _gap.StandardOutput.ReadLineAsync());
            Assert.Equal("Selected A01.TRIP_NAME.IN", await _gap.StandardOutput.ReadLineAsync());
            userInteraction.Verify(ui => ui.DisplayError(It.IsAny<string>(), It.IsAny<string>()), Times.Never);
        }
    }
}
