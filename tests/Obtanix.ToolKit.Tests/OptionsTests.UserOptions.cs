/*
 * Checks that tool options survive a round trip through files kept beside the tool: user options
 * holding CAN network properties and trend charts, developer options, and data-log options. It
 * also checks the errors given for missing or malformed user-option files. UserOptionsStore and
 * DeveloperOptionsStore are singletons shared by every test, so each test first calls
 * LoadDefaultOptions to start from defaults. User options are saved under the tool's name with the
 * .wusop extension, and loading them back leaves HasChanges false.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Loading and saving user options (compiled once TrendChartDescriptor, which the options
    /// services read older trend charts through, is in the ToolKit: see the test project).
    /// </summary>
    public partial class OptionsTests
    {
        [Fact]
        public void UserOptionsAreSavedBesideTheToolAndLoadedBack()
        {
            var toolPath = Path.Combine(_folder, "Pump.wtool");
            var store = UserOptionsStore.Singleton;
            store.LoadDefaultOptions();
            // Resetting HasChanges after loading the defaults means the checks below see only the
            // changes this test makes.
            store.ResetOptionsHasChanges();

            // Setting the last used network and storing CAN 1 properties at 250 kbit/s both count
            // as changes.
            store.Options.LastUsedCanNetworkName = "CAN 1";
            store.SaveNetworkProperties("CAN 1", CanProperties(BaudRateMode.Baud_250KBit));
            Assert.True(store.HasChanges);
            // Saving writes Pump.wusop next to Pump.wtool and clears HasChanges.
            store.SaveOptionsToFile(toolPath);
            Assert.False(store.HasChanges);
            Assert.True(File.Exists(Path.Combine(_folder, "Pump.wusop")));

            store.LoadDefaultOptions();
            Assert.True(store.OptionFileExists(toolPath));
            store.LoadOptionsFromFile(toolPath);

            Assert.False(store.HasChanges);
            Assert.Equal(ToolUserOptions.LatestVersion, store.Options.Version);
            Assert.Equal("CAN 1", store.GetLastUsedCanNetworkName());
            // Passing null defaults is enough here because CAN 1 has stored properties. The baud
            // rate and the 750 ms CANopen timeout set by CanProperties come back.
            var loaded = Assert.IsType<CanNetwork.NetworkProperties>(store.GetNetworkProperties("CAN 1", null));
            Assert.Equal(BaudRateMode.Baud_250KBit, loaded.CurrentBaudRate);
            Assert.Equal(TimeSpan.FromMilliseconds(750), ((CanOpenProtocolProperties)loaded.CurrentProtocol).Timeout);

            // A CAN network with nothing stored starts from a copy of the last used CAN network;
            // any other kind of network gets the defaults it was asked with.
            var other = store.GetNetworkProperties("CAN 2", CanProperties(BaudRateMode.Baud_1MBit));
            Assert.NotSame(loaded, other);
            Assert.Equal(BaudRateMode.Baud_250KBit, ((CanNetwork.NetworkProperties)other).CurrentBaudRate);
            var tcpDefaults = new Mock<INetworkProperties>().Object;
            // For the TCP network, the default object passed in is returned itself.
            Assert.Same(tcpDefaults, store.GetNetworkProperties("TCP", tcpDefaults));
        }

        [Fact]
        public void UserOptionsFilesThatAreMissingOrMalformedAreRefused()
        {
            var store = UserOptionsStore.Singleton;
            store.LoadDefaultOptions();
            store.ResetOptionsHasChanges();
            var options = store.Options;

            // Unchanged options loaded from nowhere are not written.
            var toolPath = Path.Combine(_folder, "Empty.wtool");
            // Nothing changed after the defaults were loaded, so no Empty.wusop is written and
            // loading it throws.
            store.SaveOptionsToFile(toolPath);
            Assert.False(store.OptionFileExists(toolPath));
            Assert.Throws<Exception>(() => store.LoadOptionsFromFile(toolPath));

            var badPath = Path.Combine(_folder, "Bad.wtool");
            // A network entry without a NetworkName makes the load fail with a message naming that
            // field.
            File.WriteAllText(Path.ChangeExtension(badPath, ".wusop"), "{ \"Version\": 11, \"NetworkProperties\": [ { \"Properties\": {} } ] }");
            var error = Assert.Throws<Exception>(() => store.LoadOptionsFromFile(badPath));
            Assert.Contains("incorrect format", error.Message);
            Assert.Contains("NetworkName", error.Message);

            // A file holding only a version for which the store has no schema is refused as well.
            File.WriteAllText(Path.ChangeExtension(badPath, ".wusop"), "{ \"Version\": 12 }");
            error = Assert.Throws<Exception>(() => store.LoadOptionsFromFile(badPath));
            Assert.Contains("Schema not found", error.Message);
            // After both failed loads, the store still holds the options object it had before.
            Assert.Same(options, store.Options);
        }

        [Fact]
        public void DeveloperOptionsAndDefaultDataLogOptionsAreSavedAndLoadedBack()
        {
            var toolPath = Path.Combine(_folder, "Design.wtool");
            var store = DeveloperOptionsStore.Singleton;
            store.LoadDefaultOptions();
            // One developer option is changed, saved, and read back from the file after a reset to
            // defaults.
            store.Options.DesignToolsWindow.SelectedTab = "Components";
            store.SaveOptionsToFile(toolPath);

            store.LoadDefaultOptions();
            store.LoadOptionsFromFile(toolPath);
            Assert.Equal("Components", store.Options.DesignToolsWindow.SelectedTab);

            var dataLogPath = Path.Combine(_folder, "Run");
            // Save is given the path without an extension and adds .wdlop, which OpenAsync is then
            // given. Default options hold no sources.
            new DataLogOptions().Save(dataLogPath);
            // Task.Run starts OpenAsync on the thread pool, so its awaits do not depend on the
            // test thread, and GetResult blocks until it finishes.
            var dataLog = Task.Run(() => DataLogOptions.OpenAsync(dataLogPath + ".wdlop")).GetAwaiter().GetResult();
            Assert.Empty(dataLog.Sources);
        }

        [Fact]
        public void ATrendChartSavedInTheUserOptionsIsLoadedBackWithItsPlots()
        {
            var toolPath = Path.Combine(_folder, "Trend.wtool");
            var store = UserOptionsStore.Singleton;
            store.LoadDefaultOptions();
            var modes = new EnumerationDescriptor("Modes", new[] { new EnumerationDescriptor.EnumerationElement("Off", 0), new EnumerationDescriptor.EnumerationElement("On", 1) });
            // A read-write parameter with handle 7 whose values use the Off/On enumeration, placed
            // on the device Engine.
            var mode = new ParameterDescriptor("Motor.Mode", new CommunicationProperties(7), null, AccessType.ReadWrite, false, new EnumeratedIntegerDescriptor(8, modes, false));
            var name = new ToolParameterName(new DeviceName("Engine"), mode.Name);
            var chart = new TrendChartDescriptor(new PlotLegendConfiguration());
            // The chart logs the parameter's values and plots them on the left axis.
            var log = chart.DataLog.AddParameterValueLog(new LocalizedString("Mode"), name, mode, LocalizedEnumeration.Get(mode));
            chart.AddPlot(new Plot(chart.GetNextColor(), log, chart.EarliestOriginalStartTime, new NumberFormat(), true, false, Plot.VerticalAxisPosition.Left));
            store.Options.TrendChartConfigurations.Add(new TrendChartConfiguration("Modes", false, chart));
            // Adding a chart to the list is followed by NotifyChanges, so the store counts it as a
            // change. The previous test shows that unchanged options are not written.
            store.Options.NotifyChanges();
            store.SaveOptionsToFile(toolPath);

            store.LoadDefaultOptions();
            store.LoadOptionsFromFile(toolPath);
            var configuration = store.Options.TrendChartConfigurations.Single();
            // The loaded configuration matches the chart it was saved from. The plot's parameter
            // comes back with its name, handle 7 and enumeration, whose text is "Off, On".
            Assert.False(configuration.HasConfigurationChanges(chart));
            var plot = configuration.TrendChartDescriptor.Plots.Single();
            var descriptor = plot.ParameterValueLog.ParameterDescriptor;
            Assert.Equal(mode.Name, descriptor.Name);
            Assert.Equal(7u, descriptor.CommunicationProperties.ServlinkHandle);
            Assert.Equal(modes, ((EnumeratedIntegerDescriptor)descriptor.DataTypeDescriptor).Enumeration);
            Assert.Equal("Off, On", plot.Enumeration.ToString());
        }
    }
}
