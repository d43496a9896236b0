/*
 * Tests the tool utilities of Tasks on a small tool written from the XCP SID: one page with a
 * label whose text is Speed. The add-in folder holds a copy of this test assembly, so the
 * Translator class at the end is the add-in the localization calls load and run. A localized tool
 * is reopened with LocalizationProvider pointed at the resources folder written beside it and set
 * to a culture, and the label's text is read back. LocalizationProvider is static, so Dispose
 * clears it after each test.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Xml.Schema;
using Obtanix.LocalizationAddIn;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.LegacyUISerialization;
using Obtanix.ToolKit.Tool;
using Xunit;

namespace Obtanix.Automation.Tests
{
    /// <summary>The tool utilities of Tasks: a tool specification, a localized tool, a sealed tool as the SID location.</summary>
    public sealed class ToolUtilitiesTests : IDisposable
    {
        private readonly Bench _bench = new Bench();

        public void Dispose()
        {
            // Clears the static provider so one test's resources and culture do not carry into the
            // next.
            LocalizationProvider.Clear();
            LocalizationProvider.CurrentCulture = null;
            _bench.Dispose();
        }

        /// <summary>A tool for the XCP SID with a page holding a label, saved as the ToolKit saves it.</summary>
        private string WriteTool(string fileName)
        {
            // The SID file stays in the bench folder, where the sealed-tool test later deletes it.
            using (var sid = new SidDocument(_bench.WriteSid("MyApp_1.0.sid", Bench.XcpSidXml)))
            {
                var tool = new ToolDocument(sid) { ToolName = new LocalizedString("Pump") };
                var page = new Page("Overview");
                page.AddChild(new ToolLabelDescriptor { Text = new LocalizedString("Speed") });
                tool.CurrentOnlineView.PageContainers.AddPage(page);
                string path = _bench.PathOf(fileName);
                using (var file = File.Create(path))
                {
                    // SaveTo is given both the target path and the open stream.
                    tool.SaveTo(path, file);
                }
                return path;
            }
        }

        /// <summary>An add-in folder holding a copy of this assembly (with Translator) as Translator.dll.</summary>
        private string WriteAddInFolder()
        {
            string folder = Directory.CreateDirectory(_bench.PathOf("AddIns")).FullName;
            // Copies the assembly that contains Translator, so the add-in loader finds that class
            // inside it.
            File.Copy(typeof(Translator).Assembly.Location, Path.Combine(folder, "Translator.dll"));
            return folder;
        }

        private static ToolDocument Open(string path)
        {
            using (var file = File.OpenRead(path))
            {
                // Opens with the file name minus its extension as the document name, using the
                // legacy UI deserializer.
                return ToolDocument.Open(file, Path.GetFileNameWithoutExtension(path), new LegacyUIDeserializer(), null);
            }
        }

        private static ToolLabelDescriptor Label(ToolDocument tool)
        {
            // The first page must hold exactly one label, or Single throws.
            return (ToolLabelDescriptor)tool.CurrentOnlineView.Pages.GetPage(0).Children.Single(child => child is ToolLabelDescriptor);
        }

        [Fact]
        public void MakesAToolSpecificationThatTheShippedSchemaAccepts()
        {
            string tool = WriteTool("pump.wtool");

            XmlDocument specification = Tasks.CreateToolSpecification(tool);

            var schemas = new XmlSchemaSet();
            // Validates against the schema shipped in the output folder. With no handler given,
            // Validate throws on the first error.
            schemas.Add("", Path.Combine(Bench.OutputFolder, "ToolSpecification", "Schemas", "ToolSpecSchema03.xsd"));
            specification.Schemas = schemas;
            specification.Validate(null);
            // The label text shows up in the specification.
            Assert.Contains("Speed", specification.OuterXml);
            // A tool file that does not exist is refused with FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Tasks.CreateToolSpecification(_bench.PathOf("missing.wtool")));
        }

        [Fact]
        public void LocalizesAToolInPlaceSoThatItOpensWithTheTranslatedText()
        {
            string tool = WriteTool("pump.wtool");
            string addIns = WriteAddInFolder();

            // Localizes in place, writing resources to a folder named after the tool with
            // .Resources appended.
            Tasks.LocalizeTool(tool, "Translator.dll", addIns);

            string resources = tool + ".Resources";
            using (var german = new ResourceReader(Path.Combine(resources, "de-DE.resources")))
            {
                // The German resources hold the translated Speed.
                Assert.Contains("Drehzahl", german.Cast<DictionaryEntry>().Select(entry => entry.Value));
            }
            using (var opened = Open(tool))
            {
                // The saved tool records which add-in localized it.
                Assert.Equal("Translator.dll", opened.LocalizationAddInName);
                LocalizationProvider.ResourcesFolder = new DirectoryInfo(resources);
                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
                // With the provider set to the new resources and German, the label resolves to
                // Drehzahl.
                Assert.Equal("Drehzahl", Label(opened).Text.ToString());
            }
        }

        [Fact]
        public void CreatesALocalizedCopyAndLeavesTheSourceAsItWas()
        {
            string tool = WriteTool("pump.wtool");
            string addIns = WriteAddInFolder();
            string copy = _bench.PathOf("pump-de.wtool");

            Tasks.CreateLocalizedTool(tool, "Translator.dll", copy, addIns);

            // The copy gets its own resources folder, with a French file among them.
            Assert.True(File.Exists(Path.Combine(copy + ".Resources", "fr-FR.resources")));
            // Nothing is written beside the source tool.
            Assert.False(Directory.Exists(tool + ".Resources"));
            using (var source = Open(tool))
            {
                // The source label has no localization index, so it was left untouched.
                Assert.Null(Label(source).Text.LocalizationIndex);
            }
            using (var opened = Open(copy))
            {
                LocalizationProvider.ResourcesFolder = new DirectoryInfo(copy + ".Resources");
                LocalizationProvider.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
                // Translator gives Vitesse for every locale other than de-DE, so French reads
                // Vitesse.
                Assert.Equal("Vitesse", Label(opened).Text.ToString());
            }
        }

        [Fact]
        public void RefusesAMissingToolOrAddInOrCopyAndLeavesTheToolAsItWas()
        {
            string tool = WriteTool("pump.wtool");
            string addIns = WriteAddInFolder();
            // Kept to show that the refused calls leave the tool file unchanged.
            byte[] before = File.ReadAllBytes(tool);

            Assert.Throws<FileNotFoundException>(() => Tasks.LocalizeTool(_bench.PathOf("missing.wtool"), "Translator.dll", addIns));
            var noAddIn = Assert.Throws<FileNotFoundException>(() => Tasks.LocalizeTool(tool, "Missing.dll", addIns));
            // A missing add-in is reported by file name.
            Assert.Equal("Localization AddIn library Missing.dll not found", noAddIn.Message);
            // The tool file copied as a dll is not an assembly holding an add-in, so LocalizeTool
            // refuses it with ArgumentException.
            File.Copy(tool, Path.Combine(addIns, "NotAnAddIn.dll"));
            Assert.Throws<ArgumentException>(() => Tasks.LocalizeTool(tool, "NotAnAddIn.dll", addIns));
            Assert.Equal(before, File.ReadAllBytes(tool));
            Assert.False(Directory.Exists(tool + ".Resources"));

            // A copy that cannot be written is reported and nothing is localized.
            var noCopy = Assert.Throws<Exception>(() => Tasks.CreateLocalizedTool(tool, "Translator.dll", _bench.PathOf(Path.Combine("missing", "pump.wtool")), addIns));
            // The copy's folder does not exist, so the working copy cannot be created and the call
            // throws.
            Assert.StartsWith("Failed to create localized tool working copy.", noCopy.Message);
        }

        [Fact]
        public void ReadsTheSidOfASealedToolGivenAsTheSidLocation()
        {
            string tool = WriteTool("pump.wtool");
            string sealedTool = _bench.PathOf("pump.wstool");
            using (var document = Open(tool))
            using (var file = File.Create(sealedTool))
            {
                // The document is given the tool's path as its file name before it is sealed.
                document.FileName = tool;
                // Wraps the document in the sealed file, adds the SID to it and saves.
                var sealedDocument = new SealedToolDocument(file, document);
                sealedDocument.AddSidFileName(_bench.PathOf("MyApp_1.0.sid"));
                sealedDocument.Save();
            }

            using (var slave = _bench.StartXcpSlave())
            {
                // With the SID file deleted, the sealed tool is the only place left to find the
                // SID, both for the settings and for the session.
                File.Delete(_bench.PathOf("MyApp_1.0.sid"));
                // Pump matches the ToolName set in WriteTool.
                using (var settings = Tasks.CreateSettings("MyApp Version-1", sealedTool, new[] { "Pump" }, false))
                {
                    Assert.Equal((short)100, settings.GetValue("Motor.Speed"));
                    // CurveX is absent from these settings, unlike settings made from the SID
                    // folder.
                    Assert.False(settings.SettingExists("CurveX"));
                }
                using (var network = Tasks.CreateIpNetwork())
                using (var session = network.CreateXcpTcpSession("127.0.0.1", slave.Port, sealedTool))
                {
                    // The session takes the sealed tool as its SID location and reads the slave's
                    // Motor.Speed as 100.
                    Assert.Equal((short)100, session.ReadValues(new[] { "Motor.Speed" }).Single().Data);
                }
            }
        }
    }

    /// <summary>The localization add-in that the tests place in an add-in folder: German and French for two texts.</summary>
    public class Translator : ILocalizationAddInLibrary1
    {
        public CultureInfo[] Locales => new[] { CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("de-DE"), CultureInfo.GetCultureInfo("fr-FR") };

        /// <summary>
        /// The index is the default text prefixed with text.; the parameter name is not used.
        /// </summary>
        public string GetLocalizationIndex(string[] parameterName, string defaultText) => "text." + defaultText;

        public string LocalizedText(string localizationIndex, CultureInfo locale)
        {
            // Removes the text. prefix that GetLocalizationIndex added.
            string text = localizationIndex.Substring("text.".Length);
            // Only Speed is translated: Drehzahl for de-DE and Vitesse for any other locale.
            if (text == "Speed") return locale.Name == "de-DE" ? "Drehzahl" : "Vitesse";
            // Every other text gets null.
            return null;
        }
    }
}
