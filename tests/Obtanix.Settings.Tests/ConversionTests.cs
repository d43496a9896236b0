/*
 * Checks ConvertSettingsProcedure, which turns a saved settings file into one for another SID,
 * either through a conversion library in LibraryFolder or by carrying values across by name.
 * Source and target SIDs are built with TestFiles, and settings are saved and reopened through the
 * Save and Open helpers of SettingsFileTests. Convert then drives the procedure to completion and
 * captures its result, its failure text and whether a library was used. Messages and Editor record
 * what the procedure reports and which settings it hands on for editing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using IUserMessages = Obtanix.SettingsConversion.IUserMessages;
using Xunit;
using static Obtanix.Settings.Tests.SettingsFileTests;

namespace Obtanix.Settings.Tests
{
    public class ConversionTests
    {
        /// <summary>The conversion libraries as the program installs them, beside the SID that 004 converts to.</summary>
        private static readonly string LibraryFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SettingsConversion");

        /// <summary>
        /// Collects each kind of message in its own list for the assertions.
        /// </summary>
        private class Messages : IUserMessages
        {
            public readonly List<string> Errors = new List<string>(), Warnings = new List<string>(), Information = new List<string>();

            public void AddError(string error) => Errors.Add(error);

            public void AddWarning(string warning) => Warnings.Add(warning);

            public void AddInformation(string information) => Information.Add(information);
        }

        /// <summary>
        /// Records the descriptors the procedure asks the user to edit and finishes at once without
        /// changing anything, so the procedure continues with the values it has.
        /// </summary>
        private class Editor : ISettingsEditor
        {
            public IList<IParameterDescriptor> Edited;

            public void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished)
            {
                Edited = descriptors;
                editSettingsFinished();
            }
        }

        /// <summary>
        /// Filled by the procedure's callbacks; the tests expect Failure to be null on success and
        /// Result to be null on failure.
        /// </summary>
        private class Outcome
        {
            public ConversionResult Result;
            public string Failure;
            public bool UsedConversionLibrary;
        }

        /// <summary>Runs the procedure as the conversion wizard does.</summary>
        private static Outcome Convert(SettingsFile original, ISidDocument target, string libraryFolder, ISettingsEditor editor = null, IUserMessages messages = null)
        {
            var outcome = new Outcome();
            // A null messages argument gets a fresh Messages that nothing reads.
            using (var procedure = new ConvertSettingsProcedure(original, libraryFolder, editor, target,
                result => outcome.Result = result, failure => outcome.Failure = failure, messages ?? new Messages(), null))
            {
                // Blocking with GetAwaiter().GetResult rethrows an exception from the conversion
                // unwrapped rather than inside an AggregateException.
                procedure.Convert().GetAwaiter().GetResult();
                // Read while the procedure is still undisposed.
                outcome.UsedConversionLibrary = procedure.UsedConversionLibrary;
            }
            return outcome;
        }

        /// <summary>A settings file of the SID, saved and opened again, with the given values.</summary>
        private static SettingsFile SavedSettings(TestFiles files, ISidDocument sid, params string[] namesAndValues)
        {
            var settings = new SettingsFile(sid) { FilePath = files.PathOf(Guid.NewGuid().ToString("N") + ".wset") };
            // namesAndValues alternate name and value, so ("A", "1", "B", "2") writes A and then
            // B. An odd count would index past the end on its last name.
            for (int i = 0; i < namesAndValues.Length; i += 2)
                settings.Parameter(Name(namesAndValues[i])).WriteValue(new TextValue(namesAndValues[i + 1]), null, null);
            // Saved and opened again, so the conversion starts from what was read back from disk.
            Save(settings);
            return Open(settings.FilePath);
        }

        /// <summary>
        /// Each SID built here gets the DiffErrEnum enumeration (Alarm = 0, Shutdown = 1) ahead of
        /// its parameters. DiffErrMode is an unsigned 8-bit integer over that enumeration.
        /// </summary>
        private static string DvpSid(string parameters) =>
            "<Enumeration Name=\"DiffErrEnum\"><Element Name=\"Alarm\" Value=\"0\" /><Element Name=\"Shutdown\" Value=\"1\" /></Enumeration>" + parameters;

        private const string DiffErrMode = "<Integer Enumeration=\"DiffErrEnum\" Size=\"8\" IsSigned=\"false\" />";

        /// <summary>
        /// A _Common namespace with one float setting, _Gain, initially 1, used by both source and
        /// target SIDs.
        /// </summary>
        private static readonly string Common = TestFiles.Namespace("_Common", TestFiles.Setting("_Gain", TestFiles.Float, "1"));

        [Fact]
        public void Dvp300Version40SettingsMoveToTheRedundancyManagerOfDvp401Version36()
        {
            using (var files = new TestFiles())
            {
                // The source keeps the redundancy settings in _ShaftRedundancyManagerParms. The
                // target renames that namespace, adds _Trim to _Common, and adds two Calc
                // settings.
                var source = files.Sid("DVP300ServiceTool_SID Version-40", DvpSid(Common + TestFiles.Namespace("_ShaftRedundancyManagerParms",
                    TestFiles.Setting("_DiffErrMode", DiffErrMode, "Alarm"),
                    TestFiles.Setting("_DualResolverMaxDiffAlarm", TestFiles.Float, "1"),
                    TestFiles.Setting("_DualResolverMaxDiffShutdown", TestFiles.Float, "2"))));
                // A strict target refuses a name-only conversion, as the Pump test shows, so the
                // values here have to come through the library.
                var target = files.Sid("DVP401ServiceTool_SID Version-36", DvpSid(
                    TestFiles.Namespace("_Common", TestFiles.Setting("_Gain", TestFiles.Float, "1"), TestFiles.Setting("_Trim", TestFiles.Float, "0.25"))
                    + TestFiles.Namespace("_RedundancyManagerParms",
                    TestFiles.Setting("_DiffErrMode", DiffErrMode, "Alarm"),
                    TestFiles.Setting("_DualResolverMaxDiffAlarm", TestFiles.Float, "0"),
                    TestFiles.Setting("_DualResolverMaxDiffAlarmCalc", TestFiles.Float, "0"),
                    TestFiles.Setting("_DualResolverMaxDiffShutdown", TestFiles.Float, "0"),
                    TestFiles.Setting("_DualResolverMaxDiffShutdownCalc", TestFiles.Float, "0"))), strictConversion: true);
                var original = SavedSettings(files, source, "_Common._Gain", "3.5", "_ShaftRedundancyManagerParms._DiffErrMode", "Shutdown",
                    "_ShaftRedundancyManagerParms._DualResolverMaxDiffAlarm", "1.5", "_ShaftRedundancyManagerParms._DualResolverMaxDiffShutdown", "4.25");
                var editor = new Editor();

                var outcome = Convert(original, target, LibraryFolder, editor);

                Assert.Null(outcome.Failure);
                Assert.True(outcome.UsedConversionLibrary);
                // The Calc settings must hold the same 1.5 and 4.25 as the settings beside them,
                // while _Trim keeps its initial 0.25.
                var converted = outcome.Result.SettingsFile;
                Assert.Same(original, outcome.Result.OriginalSettingsFile);
                Assert.Equal("DVP401ServiceTool_SID Version-36", converted.SidSpecification);
                // Maps every converted setting by display name so the whole file is compared in
                // one assertion.
                var values = converted.Cast<Obtanix.DataAccess.IBasicParameter>().ToDictionary(p => p.Name.DisplayName, p => p.TextValue.AsString());
                Assert.Equal(new Dictionary<string, string>
                {
                    ["_Common._Gain"] = "3.5",
                    ["_Common._Trim"] = "0.25",
                    ["_RedundancyManagerParms._DiffErrMode"] = "Shutdown",
                    ["_RedundancyManagerParms._DualResolverMaxDiffAlarm"] = "1.5",
                    ["_RedundancyManagerParms._DualResolverMaxDiffAlarmCalc"] = "1.5",
                    ["_RedundancyManagerParms._DualResolverMaxDiffShutdown"] = "4.25",
                    ["_RedundancyManagerParms._DualResolverMaxDiffShutdownCalc"] = "4.25",
                }, values);
                // The one target setting that neither the file nor the library gave a value is handed to the user.
                Assert.Equal(new[] { "_Common._Trim" }, editor.Edited.Select(d => d.Name.DisplayName));
                // With every target setting valued, the converted file is not partial.
                Assert.False(converted.IsPartial);
            }
        }

        [Theory]
        [InlineData("DVP500ServiceTool_SID Version-27", "DVP502ServiceTool_SID Version-46")]
        [InlineData("DVP502ServiceTool_SID Version-40", "DVP 5418-8082- Version-45")]
        [InlineData("DVP501ServiceTool_SID Version-34", "DVP502ServiceTool_SID Version-40")]
        [InlineData("DVP500ServiceTool_SID Version-27", "DVP501ServiceTool_SID Version-34")]
        [InlineData("DVP501ServiceTool_SID Version-34", "DVP501CServiceTool_SID Version-35")]
        [InlineData("DVP502ServiceTool_SID Version-46", "DVP503ServiceTool_SID Version-48")]
        public void EachConversionLibraryConvertsToItsSpecification(string sourceSpecification, string targetSpecification)
        {
            // The try/finally sits inside the using, so the extra SID written into the library
            // folder is removed even when an assertion fails.
            using (var files = new TestFiles())
            try
            {
                // 004 reads its target SID from the library folder.
                var target = files.Sid(targetSpecification, Common, strictConversion: true,
                    fileName: targetSpecification.StartsWith("DVP 5418") ? Path.Combine(LibraryFolder, "DVP 5418-8082-.sid") : null);
                // Each source holds only _Gain, set to 3.5, which the library must carry into the
                // target.
                var original = SavedSettings(files, files.Sid(sourceSpecification, Common), "_Common._Gain", "3.5");
                var messages = new Messages();

                var outcome = Convert(original, target, LibraryFolder, null, messages);

                Assert.Null(outcome.Failure);
                Assert.True(outcome.UsedConversionLibrary);
                Assert.Empty(messages.Errors);
                Assert.Equal(targetSpecification, outcome.Result.SettingsFile.SidSpecification);
                Assert.Equal("3.5", outcome.Result.SettingsFile.Parameter(Name("_Common._Gain")).TextValue.AsString());
                if (targetSpecification.StartsWith("DVP 5418"))
                {
                    // The information message counts the converted settings: 1 here, since _Gain
                    // is the only one.
                    Assert.Equal("1 settings (No Groups) converted from DVP502ServiceTool_SID Version-40 to DVP 5418-8082- Version-45.", Assert.Single(messages.Information));
                }
            }
            finally
            {
                // File.Delete does nothing when the file is absent, so rows that never wrote it
                // pass through.
                File.Delete(Path.Combine(LibraryFolder, "DVP 5418-8082-.sid"));
            }
        }

        [Fact]
        public void WithoutALibraryValuesAreCarriedByNameUnlessTheTargetIsStrict()
        {
            using (var files = new TestFiles())
            {
                // Version 1 of the Pump SID holds Motor.Speed and Motor.Gain. Going by the
                // assertions below, version 2 keeps Speed, drops Gain and adds Ramp.
                var original = SavedSettings(files, files.PumpSid(1), "Motor.Speed", "250", "Motor.Gain", "7");

                // No library is used for the Pump SIDs, so the strict target fails outright and
                // the non-strict one carries matching names.
                var refused = Convert(original, files.PumpSid(2, strictConversion: true), LibraryFolder);
                // Converts a freshly opened copy rather than the instance that the refused run was
                // given.
                var carried = Convert(Open(original.FilePath), files.PumpSid(2), LibraryFolder);

                Assert.Null(refused.Result);
                Assert.Equal("The settings file " + Path.GetFileName(original.FilePath) + " could not be converted to match the device application Pump Version-2", refused.Failure);

                Assert.False(carried.UsedConversionLibrary);
                var result = carried.Result;
                Assert.Equal("250", result.SettingsFile.Parameter(Name("Motor.Speed")).TextValue.AsString());
                // Ramp has no source value, so the result reports missing target settings and the
                // file stays partial.
                Assert.True(result.HasMissingTargetSettings);
                Assert.Equal(new[] { "Motor.Ramp" }, result.SettingsFileDifference.UnmatchedReferenceSettings.Select(d => d.Name.DisplayName));
                Assert.Equal(new[] { "Motor.Gain" }, result.SettingsFileDifference.UnmatchedOtherSettings.Select(d => d.Name.DisplayName));
                Assert.True(result.SettingsFile.IsPartial);

                // The user maps the dropped gain onto the new ramp; the remaining settings take their initial values.
                var ramp = result.SettingsFileDifference.UnmatchedReferenceSettings[0];
                var gain = result.SettingsFileDifference.UnmatchedOtherSettings[0];
                // MapValue writes Gain's value of 7 into Ramp in the result's file. After
                // CompleteConversion, the file is no longer partial.
                Assert.True(ramp.CanMap(gain));
                ramp.MapValue(gain, result.SettingsFile, result.TargetSidDocument);
                result.CompleteConversion();

                Assert.Equal("7", result.SettingsFile.Parameter(Name("Motor.Ramp")).TextValue.AsString());
                Assert.False(result.SettingsFile.IsPartial);
            }
        }
    }
}
