/*
 * Compares two settings files whose SIDs hold logic managers. The reference has an extra manager,
 * and the edited file changes one delay. The test checks the value difference and the unmatched
 * entry the comparison reports. It also checks the HTML report that Export writes.
 */
using System.IO;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Settings.SettingsComparison;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.Settings.Tests
{
    /// <summary>Two settings files compared where their SIDs hold logic managers.</summary>
    public class LogicManagerDifferencesTests
    {
        internal const string Inputs = "<Enumeration Name=\"Inputs\"><Element Name=\"Start\" Value=\"1\" /><Element Name=\"Stop\" Value=\"2\" /><Element Name=\"Alarm\" Value=\"3\" /></Enumeration>";

        /// <summary>
        /// Every manager built here has three inputs over the Inputs enumeration. Its initial value
        /// begins with 100 and 200, and the report below shows 100 as the file's Delay on.
        /// </summary>
        internal static string Logic(string name) => "<LogicManager Name=\"" + name + "\" DelayOnText=\"Delay on\" DelayOffText=\"Delay off\" DelayUnits=\"ms\">"
            + "<Input Enumeration=\"Inputs\" /><Input Enumeration=\"Inputs\" /><Input Enumeration=\"Inputs\" /><InitialValue>100 200 Input Or NotInput And Always Start Alarm Stop</InitialValue></LogicManager>";

        [Fact]
        public void ALogicManagerThatDiffersIsReportedWithBothDelaysAndOneThatIsMissingByItsKind()
        {
            using (var files = new TestFiles())
            {
                var edited = new SettingsFile(files.Sid("Pump Version-1", Inputs + Logic("Pump.Logic"))) { FilePath = "edited.wset" };
                var reference = new SettingsFile(files.Sid("Pump Version-2", Inputs + Logic("Pump.Logic") + Logic("Pump.Backup"))) { FilePath = "reference.wset" };
                var logic = edited.GetLogicManagerParameter(new ParameterName("Pump.Logic"));
                // Only DelayOn changes, from the initial 100 to 250. Everything else is copied
                // from the current value.
                logic.WriteValue(new LogicManagerValue(logic.Value) { DelayOn = 250 }, null, null);

                var difference = new SettingsFileDifference(reference, edited);
                difference.Export(files.PathOf("differences.htm"), "F0");

                var changed = Assert.Single(difference.ValueDifferences);
                // Both values of a logic manager display as the same placeholder, so the delays
                // are visible only in the exported report.
                Assert.Equal("Pump.Logic <LogicsManager> <LogicsManager>", changed.Name + " " + changed.Value1 + " " + changed.Value2);
                // Pump.Backup exists only in the reference, the first argument to the comparison,
                // and is reported as a logic-manager name difference.
                Assert.Equal("Pump.Backup", Assert.IsType<LogicManagerParameterNameDifference>(Assert.Single(difference.UnmatchedOtherSettings)).Name.DisplayName);
                // Whitespace between tags is removed so the expected row can be matched as one
                // unbroken string. In the expected row, File1 holds the reference's 100 and File2
                // the edited 250.
                var report = Regex.Replace(File.ReadAllText(files.PathOf("differences.htm")), @">\s+<", "><");
                Assert.Contains("<td class=\"LogicManagerLeftCell\">Delay on</td><td class=\"LogicManagerRightCell\"><table><tr><td class=\"File1DifferenceCell\">100</td></tr>"
                    + "<tr><td class=\"File2DifferenceCell\">250</td></tr></table></td><td class=\"LogicManagerLeftCell\">ms</td>", report);
            }
        }
    }
}
