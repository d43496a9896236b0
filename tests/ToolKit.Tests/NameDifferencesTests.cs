/*
 * Checks that comparing settings files built from two versions of the pump SID heads each list of
 * one-sided settings with a message that names the file holding them, without its extension. The
 * service and panel are given nulls for their other arguments.
 */
using Obtanix.Settings;
using Obtanix.Settings.Tests;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKitWpf.Settings;
using Xunit;

namespace ToolKit.Tests
{
    public class NameDifferencesTests
    {
        [Fact]
        public void AComparisonHeadsTheSettingsOnlyOneFileHoldsWithThatFilesName()
        {
            using (var files = new TestFiles())
            {
                // Version 1 holds Motor.Gain, version 2 Motor.Ramp instead.
                var boiler = new SettingsFile(files.PumpSid(1)) { FilePath = files.PathOf("Boiler.wset") };
                var later = new SettingsFile(files.PumpSid(2)) { FilePath = files.PathOf("BoilerLater.wset") };

                var difference = new SettingsManagerService(null, null, null).BuildSettingsDifferences(boiler, later);
                var panel = new NameDifferencesPanelViewModel(difference, boiler, later, null, null);

                // File1DifferenceMessage names BoilerLater as the source, so its list,
                // UnresolvedSourceSettings, holds Motor.Ramp, which only version 2 has. The second
                // message and list hold version 1's Motor.Gain.
                Assert.Equal("Settings from BoilerLater not in Boiler", panel.File1DifferenceMessage);
                Assert.Equal("Motor.Ramp", Assert.Single(panel.UnresolvedSourceSettings).Name.DisplayName);
                Assert.Equal("Settings from Boiler not in BoilerLater", panel.File2DifferenceMessage);
                Assert.Equal("Motor.Gain", Assert.Single(panel.UnresolvedTargetSettings).Name.DisplayName);
            }
        }
    }
}
