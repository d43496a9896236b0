/*
 * Compares two settings files whose SIDs hold structures marked as settings. The edited file
 * changes one field. The test checks how the changed structure and a structure present only in the
 * reference are reported.
 */
using Obtanix.DataAccess;
using Obtanix.Settings.SettingsComparison;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.Settings.Tests
{
    /// <summary>Two settings files compared where their SIDs hold structures that are settings.</summary>
    public class StructureDifferencesTests
    {
        /// <summary>
        /// Each structure has two fields, Mode (unsigned 8-bit, initial 4) and Limit (signed
        /// 16-bit, initial -300). NonVolatileGroupId 1 on the structure makes it a setting.
        /// </summary>
        internal static string Structure(string name) => "<Structure Name=\"" + name + "\" Access=\"ReadWrite\"><CommunicationProperties Handle=\"1\" />"
            + "<DataItem Name=\"Mode\" Access=\"ReadWrite\"><Integer Size=\"8\" IsSigned=\"false\" /><InitialValue>4</InitialValue></DataItem>"
            + "<DataItem Name=\"Limit\" Access=\"ReadWrite\">" + TestFiles.Int16 + "<InitialValue>-300</InitialValue></DataItem><NonVolatileGroupId>1</NonVolatileGroupId></Structure>";

        [Fact]
        public void AStructureThatDiffersIsReportedWithItsFieldsAndOneThatIsMissingAsAStructure()
        {
            using (var files = new TestFiles())
            {
                var edited = new SettingsFile(files.Sid("Pump Version-1", Structure("Pump.Config"))) { FilePath = "edited.wset" };
                var reference = new SettingsFile(files.Sid("Pump Version-2", Structure("Pump.Config") + Structure("Pump.Backup"))) { FilePath = "reference.wset" };
                // A field is written through its dotted name under the structure, but the
                // difference is reported against the structure as a whole.
                edited.Parameter(new ParameterName("Pump.Config.Limit")).WriteValue(new TextValue("1200"), null, null);

                var difference = new SettingsFileDifference(reference, edited);

                var changed = Assert.Single(difference.ValueDifferences);
                // A structure's value displays as its field values in declaration order, separated
                // by spaces: the edited "4 1200" against the reference's "4 -300".
                Assert.Equal("Pump.Config: 4 1200, 4 -300", changed.Name + ": " + changed.Value1 + ", " + changed.Value2);
                var missing = Assert.IsType<StructureParameterNameDifference>(Assert.Single(difference.UnmatchedOtherSettings));
                // The structure found only in the reference is reported by type, with the
                // placeholder "<Structure>" as its value.
                Assert.Equal("Pump.Backup <Structure>", missing.Name.DisplayName + " " + missing.DisplayValue);
            }
        }
    }
}
