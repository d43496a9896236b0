/*
 * Runs the settings conversion library against a target SID that the tests write to disk beside
 * the conversion assembly. Small in-memory implementations of the setting, settings access and
 * message interfaces stand between the library and the tests. Convert reads source settings by
 * name, asks for target settings, and reports warnings, errors and a summary; the tests check
 * which target settings it created and what it reported. Each test writes the target SID first,
 * and Dispose deletes it after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.SettingsConversion;
using Obtanix.Tests;
using Xunit;

namespace Obtanix.SettingsConversion.Tests
{
    /// <summary>
    /// One setting's value; source and target settings use the same class.
    /// </summary>
    public class Setting : IBasicSetting1
    {
        public IConvertible Value { get; set; }
    }

    /// <summary>
    /// The original file's settings by name; the converted file's settings are made on first use.
    /// </summary>
    public class SettingsAccess : ISettingsAccess2
    {
        public Dictionary<string, Setting> Source { get; } = new Dictionary<string, Setting>();

        public Dictionary<string, Setting> Target { get; } = new Dictionary<string, Setting>();

        /// <summary>
        /// The names the conversion can look up; GetSourceSetting's dictionary indexer throws for
        /// any other name.
        /// </summary>
        public ICollection<string> SourceSettingNames => Source.Keys;

        public IBasicSetting1 GetSourceSetting(string settingName) => Source[settingName];

        /// <summary>
        /// Any name ending in Offset throws an InvalidCastException, giving the conversion a
        /// failing target setting. Other names get a new Setting on the first request, so Target
        /// holds exactly the settings that were asked for and did not throw.
        /// </summary>
        public IBasicSetting1 GetTargetSetting(string settingName)
        {
            if (settingName.EndsWith("Offset"))
            {
                throw new InvalidCastException("Offset takes a number.");
            }
            if (!Target.ContainsKey(settingName))
            {
                Target[settingName] = new Setting();
            }
            return Target[settingName];
        }
    }

    /// <summary>
    /// Collects each kind of message in its own list, in the order it was added.
    /// </summary>
    public class Messages : IUserMessages
    {
        public List<string> Errors { get; } = new List<string>();

        public List<string> Warnings { get; } = new List<string>();

        public List<string> Information { get; } = new List<string>();

        public void AddError(string error) => Errors.Add(error);

        public void AddWarning(string warning) => Warnings.Add(warning);

        public void AddInformation(string information) => Information.Add(information);
    }

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so the SID file is
    /// removed after every test.
    /// </summary>
    public class AnalyzerPluginTests : IDisposable
    {
        /// <summary>
        /// Four ReadWrite parameters are listed in the Settings group; _Reading and _LoggerRate are
        /// outside it.
        /// </summary>
        private const string TargetSid = @"<ServiceInterfaceDefinition Specification=""DVP 5418-8082- Version-45"" Identifier=""DVP 5418-8082-"">
  <Namespace Name=""_AnalogInputParams"">
    <DataItem Name=""_Mode"" Access=""ReadWrite""><Integer Size=""16"" /><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""_Gain"" Access=""ReadWrite""><Float /><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""_Offset"" Access=""ReadWrite""><Float /><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""_Filter"" Access=""ReadWrite""><Float /><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""_Reading"" Access=""ReadOnly""><Float /></DataItem>
  </Namespace>
  <DataItem Name=""_LoggerRate"" Access=""ReadWrite""><Integer Size=""16"" /><NonVolatileGroupId>2</NonVolatileGroupId></DataItem>
  <Group Name=""Customer DVP Settings"" Type=""Settings"">
    <Parameter>_AnalogInputParams._Mode</Parameter>
    <Parameter>_AnalogInputParams._Gain</Parameter>
    <Parameter>_AnalogInputParams._Offset</Parameter>
    <Parameter>_AnalogInputParams._Filter</Parameter>
  </Group>
</ServiceInterfaceDefinition>";

        /// <summary>The target .sid beside 9927-2265R.dll, where the conversion looks for it.</summary>
        private static readonly string TargetSidPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Obtanix.SidAnalyzer.ConversionManager).Assembly.CodeBase).LocalPath), "DVP 5418-8082-.sid");

        [Fact]
        public void ConvertCopiesTheOriginalValuesOfTheMarkedGroupIntoTheTargetSidsSettings()
        {
            FormattedFile.Write(TargetSidPath, TargetSid);
            var library = new ConversionClassLibrary();
            var access = new SettingsAccess();
            // _Filter is missing from the source, _Offset has a text value and _LoggerRate is not
            // in the group; each leads to a different outcome below.
            access.Source["_AnalogInputParams._Mode"] = new Setting { Value = 3 };
            access.Source["_AnalogInputParams._Gain"] = new Setting { Value = 1.25f };
            access.Source["_AnalogInputParams._Offset"] = new Setting { Value = "low" };
            access.Source["_LoggerRate"] = new Setting { Value = 10 };
            var messages = new Messages();

            Assert.Equal("DVP 5418-8082- Version-45", library.Specification);
            // The two specifications differ only in the case of Version, so the match is
            // case-sensitive.
            Assert.True(library.CanConvertFrom("DVP 5418-7999- Version-45"));
            Assert.False(library.CanConvertFrom("DVP 5418-7999- version-45"));
            // Converting from the target's own specification fails; Assert.Throws requires the
            // exact type Exception.
            Assert.Throws<Exception>(() => library.Convert("DVP 5418-8082- Version-45", access, messages));

            library.Convert("DVP502ServiceTool_SID Version-46", access, messages);

            // "_AnalogInputParams._Mode" marks customer DVP settings: only that group is converted.
            Assert.Equal(new[] { "_AnalogInputParams._Gain", "_AnalogInputParams._Mode" }, new SortedSet<string>(access.Target.Keys));
            // The values pass through unchanged, still an int and a float.
            Assert.Equal(3, access.Target["_AnalogInputParams._Mode"].Value);
            Assert.Equal(1.25f, access.Target["_AnalogInputParams._Gain"].Value);
            // _Filter is reported and never requested, so Target has no entry for it.
            Assert.Equal(new[] { "_AnalogInputParams._Filter is not in the original settings; it keeps its default value." }, messages.Warnings);
            // _Offset's error text ends with the message of the InvalidCastException from
            // GetTargetSetting.
            Assert.Equal(new[] { "_AnalogInputParams._Offset could not be converted: Offset takes a number." }, messages.Errors);
            // The count is 2 because only _Mode and _Gain were converted.
            Assert.Equal(new[] { "2 settings (Customer DVP Settings) converted from DVP502ServiceTool_SID Version-46 to DVP 5418-8082- Version-45." }, messages.Information);
        }

        [Fact]
        public void ASecondConvertConvertsItsOwnSettingsFromItsOwnSpecification()
        {
            FormattedFile.Write(TargetSidPath, TargetSid);
            var library = new ConversionClassLibrary();
            // A first conversion with empty settings runs on the same library before the one
            // checked here.
            library.Convert("DVP502ServiceTool_SID Version-46", new SettingsAccess(), new Messages());
            var access = new SettingsAccess();
            access.Source["_AnalogInputParams._Mode"] = new Setting { Value = 4 };
            var messages = new Messages();

            library.Convert("DVP503ServiceTool_SID Version-48", access, messages);

            Assert.Equal(4, access.Target["_AnalogInputParams._Mode"].Value);
            // The summary names this call's source specification and counts only _Mode.
            Assert.Equal(new[] { "1 settings (Customer DVP Settings) converted from DVP503ServiceTool_SID Version-48 to DVP 5418-8082- Version-45." }, messages.Information);
        }

        public void Dispose()
        {
            // File.Delete does nothing if the file is already gone.
            File.Delete(TargetSidPath);
        }
    }
}
