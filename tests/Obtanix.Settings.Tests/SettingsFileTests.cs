/*
 * Tests round trips of settings files and supplies the Name, Save and Open helpers that
 * LegacyFileTests imports through using static. A SettingsFile is either built from a SID's
 * defaults or opened from a path. It is then edited through its parameters, saved with success and
 * error callbacks, and reopened or compared with another file. The remaining tests cover the
 * delimited text writer and reader and the header checks that refuse unknown files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Settings.Tests
{
    public class SettingsFileTests
    {
        /// <summary>
        /// Wraps a dotted display name such as Motor.Speed in a ParameterName, the key the settings
        /// and SID collections are indexed by.
        /// </summary>
        internal static ParameterName Name(string name) => new ParameterName(name);

        /// <summary>
        /// Fails the test if Save reports an error or does not report success; the asserts run
        /// straight after the call, so they only see callbacks that Save invokes before it returns.
        /// </summary>
        internal static void Save(SettingsFile settings)
        {
            string failure = null;
            var saved = false;
            settings.Save(() => saved = true, error => failure = error);
            Assert.Null(failure);
            Assert.True(saved);
        }

        internal static SettingsFile Open(string path)
        {
            var settings = new SettingsFile(path);
            // ReadAsync runs on the thread pool, away from the test thread's synchronization
            // context that the blocking wait holds; GetAwaiter().GetResult() rethrows the original
            // exception rather than an AggregateException.
            Task.Run(() => settings.ReadAsync(null)).GetAwaiter().GetResult();
            return settings;
        }

        [Fact]
        public void SettingsMadeFromSidDefaultsAreEditedSavedAndReopened()
        {
            using (var files = new TestFiles())
            {
                var settings = new SettingsFile(files.PumpSid(1)) { FilePath = files.PathOf("pump.wset"), Notes = "bench test" };
                // Status starts at its SID default of 1.
                Assert.Equal("1", settings.Parameter(Name("Motor.Status")).TextValue.AsString());
                settings.Parameter(Name("Motor.Speed")).WriteValue(new TextValue("250"), null, null);
                // Setting the Fault bit also changes Status: the reopened file expects 9, the
                // default 1 plus 8 for bit 3.
                settings.Parameter(Name("Motor.Status-Fault")).WriteValue(new TextValue("True"), null, null);
                // WriteValues starts at index 1, so only the second element becomes 20 and the
                // first stays 5.
                settings.GetArrayParameter(Name("Limits")).WriteValues(1, new[] { new TextValue("20") }, null, null);
                Assert.True(settings.HasChanged);
                Save(settings);
                // A successful save clears HasChanged.
                Assert.False(settings.HasChanged);

                var reopened = Open(files.PathOf("pump.wset"));

                Assert.Equal("Pump Version-1", reopened.SidSpecification);
                Assert.Equal("Test application", reopened.ApplicationDescription);
                Assert.Equal("bench test", reopened.Notes);
                Assert.Equal("250", reopened.Parameter(Name("Motor.Speed")).TextValue.AsString());
                // Mode and the table were not edited, so they must come back with the values the
                // new file started with.
                Assert.Equal("Run", reopened.Parameter(Name("Motor.Mode")).TextValue.AsString());
                Assert.Equal("9", reopened.Parameter(Name("Motor.Status")).TextValue.AsString());
                Assert.Equal("True", reopened.Parameter(Name("Motor.Status-Fault")).TextValue.AsString());
                Assert.Equal(new[] { "5", "20" }, reopened.GetArrayParameter(Name("Limits")).TextValue.Elements.Select(e => e.AsString()));
                Assert.Equal(new[] { "1", "2", "3" }, reopened.GetTableParameter(Name("CurveY")).OutputArray.TextValue.Elements.Select(e => e.AsString()));
                // The reopened file must hold the same number of settings, with no value differing
                // and none missing compared with the file that was saved.
                Assert.Equal(settings.Count, reopened.Count);
                Assert.Empty(reopened.GetParameterValueDifferences(settings));
                Assert.Empty(reopened.GetSettingsMissingFrom(settings));
            }
        }

        [Fact]
        public void ComparingTwoFilesListsTheirValueAndNameDifferences()
        {
            using (var files = new TestFiles())
            {
                var edited = new SettingsFile(files.PumpSid(1)) { FilePath = files.PathOf("edited.wset") };
                edited.Parameter(Name("Motor.Speed")).WriteValue(new TextValue("250"), null, null);
                edited.GetArrayParameter(Name("Limits")).WriteValues(0, new[] { new TextValue("6") }, null, null);
                edited.GetTableParameter(Name("CurveY")).IndexArrays[0].WriteValues(2, new[] { new TextValue("120") }, null, null);
                // The reference file is built from PumpSid(2); its Motor.Speed is 100 and its set
                // of setting names differs from PumpSid(1)'s by one name each way.
                var reference = new SettingsFile(files.PumpSid(2)) { FilePath = files.PathOf("reference.wset") };

                var difference = new SettingsFileDifference(reference, edited);

                Assert.Equal(edited.FilePath, difference.OtherFileName);
                Assert.Equal(reference.FilePath, difference.ReferenceFileName);
                // Each difference reads name, the edited file's value, then the reference's;
                // arrays and tables show <Array> and <Table> instead of their elements. Sorting
                // keeps the check independent of the order the differences come in.
                Assert.Equal(new[] { "CurveY <Table> <Table>", "Limits <Array> <Array>", "Motor.Speed 250 100" },
                    difference.ValueDifferences.Select(d => d.Name + " " + d.Value1 + " " + d.Value2).OrderBy(d => d));
                // Parameter1 is the edited file's own parameter object, not a copy of it.
                Assert.Same(edited.GetIParameter(Name("Motor.Speed")), difference.ValueDifferences.Single(d => d.Name == "Motor.Speed").Parameter1);
                // Each file has exactly one setting the other lacks: Motor.Gain is reported as the
                // unmatched reference setting and Motor.Ramp as the unmatched other setting.
                Assert.Equal("Motor.Gain", Assert.Single(difference.UnmatchedReferenceSettings).Name.DisplayName);
                Assert.Equal("Motor.Ramp", Assert.Single(difference.UnmatchedOtherSettings).Name.DisplayName);
                Assert.True(difference.HasUnmatchedReferenceSettings);
            }
        }

        [Fact]
        public void DelimitedTextIsReadBackFieldForField()
        {
            var stream = new MemoryStream();
            // Each WriteFields call makes one record whose fields are split by ';'.
            using (var writer = new DelimitedTextWriter(stream, ';'))
            {
                // Covers a number, a null, a field holding the delimiter and a field holding
                // quotes.
                writer.WriteFields(new object[] { "Motor.Speed", 250, null, "a;b", "say \"hi\"" });
                writer.WriteFields(new object[] { "last" });
            }

            // ToArray still returns the bytes even if disposing the writer closed the stream.
            using (var reader = new Obtanix.DataAccess.DelimitedTextReader(new MemoryStream(stream.ToArray()), ';'))
            {
                // The number comes back as text, null as an empty string, and the delimiter and
                // quotes inside fields are kept.
                Assert.Equal(new[] { "Motor.Speed", "250", "", "a;b", "say \"hi\"" }, reader.GetDelimitedStrings());
                Assert.Equal(new[] { "last" }, reader.GetDelimitedStrings());
            }
        }

        [Fact]
        public void ReadingTheVersionKeepsUnsavedHeaderEdits()
        {
            using (var files = new TestFiles())
            {
                var settings = new SettingsFile(files.PumpSid(1)) { FilePath = files.PathOf("pump.wset") };
                // A file made from a SID is at the current format version even before it is ever
                // saved.
                Assert.Equal(SettingsFile.CurrentFileFormatVersion, settings.Version);
                Save(settings);
                settings.Notes = "changed";
                // Reading Version after a save, with Notes changed but not saved, must not reload
                // the header from disk over the new Notes.
                Assert.Equal(SettingsFile.CurrentFileFormatVersion, settings.Version);
                Assert.Null(settings.LoadMessage);
                Assert.Equal("changed", settings.Notes);
            }
        }

        [Fact]
        public void OnlySettingsFilesOfAKnownVersionOpen()
        {
            using (var files = new TestFiles())
            {
                var sid = files.PumpSid(1);
                var newer = files.PathOf("newer.wset");
                FormattedFile.Write(newer, "{}", FormattedStream.FormatTypes.Settings, SettingsFile.CurrentFileFormatVersion + 1);

                // A .sid file from the test folder has a different format type, so ReadHeader
                // alone refuses it.
                Assert.Equal("Unsupported file type.", Assert.Throws<FormatException>(() => new SettingsFile(Directory.GetFiles(files.Folder, "*.sid")[0]).ReadHeader()).Message);
                // The newer file is written with CurrentFileFormatVersion + 1, which the message
                // expects to be 28, so the current version is 27.
                Assert.Equal("Unsupported file version: 28.", Assert.Throws<FormatException>(() => new SettingsFile(newer).ReadHeader()).Message);
            }
        }
    }
}
