/*
 * Tests LocalizationProvider, a static provider, together with the localized wrappers built on it.
 * Covered are culture switching with resource files, add-in discovery and replacement, generation
 * of per-culture resource files from localization indices, and round trips through binary and JSON
 * serialization. Each test gets a fresh temporary folder and resets the provider in its
 * constructor and Dispose, because state left behind would carry into the next test. Three tests
 * follow one order: assign the TranslatorAddIn, have the wrappers assign and collect their
 * indices, point ResourcesFolder at a folder, call CreateLocalizations, and then pick a culture
 * and read the texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using Obtanix.DataSerialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Obtanix.Localize.Tests
{
    /// <summary>
    /// LocalizationProvider is process-wide, so every test starts from a cleared provider and the
    /// tests of this class run one after another.
    /// </summary>
    public class LocalizationTests : IDisposable
    {
        /// <summary>
        /// A new name for each test instance, since xUnit builds one instance per test, so add-in
        /// copies and resource files from different tests never meet.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "LocalizeTests-" + Guid.NewGuid().ToString("N"));

        public LocalizationTests()
        {
            Directory.CreateDirectory(_dir);
            LocalizationProvider.Clear();
            // A null culture stands for the default locale, which the first test shows is reported
            // as en-US.
            LocalizationProvider.CurrentCulture = null;
        }

        public void Dispose()
        {
            LocalizationProvider.Clear();
            LocalizationProvider.CurrentCulture = null;
            // The recursive delete removes the copied add-in assemblies and any generated resource
            // files along with the folder.
            Directory.Delete(_dir, true);
        }

        /// <summary>Puts a copy of this assembly (which holds TranslatorAddIn) in an add-in folder and assigns it.</summary>
        private void UseTranslatorAddIn()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_dir, "LocalizationAddIn")).FullName;
            // The add-in is this test assembly copied under a new file name. Overwriting lets the
            // helper run on a folder that already holds the copy.
            File.Copy(typeof(TranslatorAddIn).Assembly.Location, Path.Combine(folder, "Translator.dll"), true);
            LocalizationProvider.LocalizationAddInFolderPath = folder;
            LocalizationProvider.CreateLocalizationAddIn("Translator.dll");
        }

        [Fact]
        public void CultureSelection_LoadsThatCulturesResourceFile()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_dir, "Pump.wtool.Resources")).FullName;
            using (var writer = new ResourceWriter(Path.Combine(folder, "de-DE.resources")))
            {
                writer.AddResource("greeting", "Hallo");
            }
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(folder);
            var raised = new List<string>();
            // The text is read inside the event, so each entry records what the new culture yields
            // at the moment it is announced.
            Action<CultureInfo> handler = c => raised.Add(c.Name + ":" + LocalizationProvider.LocalizedText("greeting", "Hello"));
            LocalizationProvider.CurrentCultureChanged += handler;
            try
            {
                LocalizationProvider.CurrentCulture = new CultureInfo("de-DE");
                // A key missing from the resources, and a null key, both fall back to the default
                // text.
                Assert.Equal("Bye", LocalizationProvider.LocalizedText("farewell", "Bye"));
                Assert.Equal("Hello", LocalizationProvider.LocalizedText(null, "Hello"));

                // Setting de-DE again raises no event, so the list below holds only one de-DE
                // entry.
                LocalizationProvider.CurrentCulture = new CultureInfo("de-DE");
                LocalizationProvider.CurrentCulture = new CultureInfo("fr-FR"); // no file: default text
                LocalizationProvider.CurrentCulture = null;                     // back to the default locale
            }
            finally
            {
                LocalizationProvider.CurrentCultureChanged -= handler;
            }
            // Three events for five assignments: the first de-DE, fr-FR with no file falling back
            // to Hello, and null reported as en-US.
            Assert.Equal(new[] { "de-DE:Hallo", "fr-FR:Hello", "en-US:Hello" }, raised);
            Assert.True(LocalizationProvider.ResourceLocalesAvailable);
            // the de-DE file is no longer held open, so it can be rewritten, nor after a close in de-DE
            File.Open(Path.Combine(folder, "de-DE.resources"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            LocalizationProvider.CurrentCulture = new CultureInfo("de-DE");
            LocalizationProvider.Clear();
            File.Open(Path.Combine(folder, "de-DE.resources"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void CommandButtons_ExpandToOneRowPerText_AnEmptyTextToo()
        {
            var buttons = new LocalizedStringCollection { new LocalizedString("Acknowledge", "Ack|1"), new LocalizedString(null, "Blank|2") };
            var rows = new LocalizedStringCollectionConverter().GetProperties(null, buttons, null);
            // Each entry becomes one property row whose value is its second argument, and the
            // entry with a null first argument still gets its row.
            Assert.Equal(new[] { "Ack|1", "Blank|2" }, rows.Cast<PropertyDescriptor>().Select(row => row.GetValue(buttons)));
        }

        [Fact]
        public void AddIns_AreFoundInTheFolder_AndReplaced()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_dir, "LocalizationAddIn")).FullName;
            File.Copy(typeof(TranslatorAddIn).Assembly.Location, Path.Combine(folder, "Translator.dll"));
            File.Copy(typeof(ParameterName).Assembly.Location, Path.Combine(folder, "NoAddIn.dll"));
            // The folder holds one real add-in, an assembly without an add-in type, and a file
            // that is not an assembly. Only the first may be listed.
            File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not an assembly");
            LocalizationProvider.LocalizationAddInFolderPath = folder;
            var changes = new List<bool>();
            Action<bool> handler = changes.Add;
            LocalizationProvider.LocalizationAddInChanged += handler;
            try
            {
                Assert.Equal(new[] { "Translator.dll" }, LocalizationProvider.GetAvailableAddInNames());

                LocalizationProvider.CreateLocalizationAddIn("Translator.dll");
                Assert.Contains(CultureInfo.GetCultureInfo("de-DE"), LocalizationProvider.AddInLocales);
                // The index comes from the add-in, which joins the name parts with dots and
                // appends "|" and the default text.
                Assert.Equal("Pump.Speed|Speed", LocalizationProvider.GetLocalizationIndex(new[] { "Pump", "Speed" }, "Speed"));

                // the assigned add-in is not IDisposable; replacing it must still work
                LocalizationProvider.CreateLocalizationAddIn("Translator.dll");
                // A missing file raises the event with false and leaves no add-in assigned, so
                // AddInLocales becomes null.
                LocalizationProvider.CreateLocalizationAddIn("Missing.dll");
            }
            finally
            {
                LocalizationProvider.LocalizationAddInChanged -= handler;
            }
            // Assigning Translator.dll twice gives two true events, because the second call
            // replaces the first add-in.
            Assert.Equal(new[] { true, true, false }, changes);
            Assert.False(LocalizationProvider.AddInAssigned);
            Assert.Null(LocalizationProvider.AddInLocales);
        }

        [Fact]
        public void Enumeration_ShowsTranslatedElements_AndWritesTheirValues()
        {
            UseTranslatorAddIn();
            var enumeration = new EnumerationDescriptor("Pump.Mode", new[]
            {
                new EnumerationDescriptor.EnumerationElement("On", 1), new EnumerationDescriptor.EnumerationElement("Off", 0)
            }, "Other");
            var parameter = new ParameterDescriptor("Pump.Mode", null, 4, AccessType.ReadWrite, false, new EnumeratedIntegerDescriptor(8, enumeration, false));
            LocalizedEnumeration localized = LocalizedEnumeration.Get(parameter);
            // The indices must be assigned before AddLocalizationIndicesTo can collect them.
            localized.AssignLocalizationIndices();
            var indices = new HashSet<string>();
            localized.AddLocalizationIndicesTo(indices);

            // The test never creates this folder, yet the listing below needs it, so
            // CreateLocalizations must create it.
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(Path.Combine(_dir, "Pump.wtool.Resources"));
            LocalizationProvider.CreateLocalizations(indices);
            // No en-US file is written, because TranslatorAddIn returns null for every locale
            // other than de-DE and fr-FR.
            Assert.Equal(new[] { "de-DE.resources", "fr-FR.resources" },
                Directory.GetFiles(LocalizationProvider.ResourcesFolder.FullName).Select(Path.GetFileName).OrderBy(n => n));

            LocalizationProvider.CurrentCulture = new CultureInfo("de-DE");
            // The elements are joined with ", " and the text for other values follows " : ".
            Assert.Equal("Ein, Aus : Andere", localized.ToString());
            Assert.Equal("Andere", localized.GetDisplayString("Other"));
            Assert.Equal("7", localized.GetDisplayString("7"));
            // The display value of Off maps back to Off, and the translated default text Andere
            // maps to Other. The plain text Aus maps to nothing.
            Assert.Equal("Off", localized.GetWritableValue(localized.GetDisplayValue("Off")).AsString());
            Assert.Equal("Other", localized.GetWritableValue("Andere").AsString());
            Assert.Null(localized.GetWritableValue("Aus"));
            // A second Get for the same parameter returns the cached wrapper instead of building a
            // new one.
            Assert.Same(localized, LocalizedEnumeration.Get(parameter));
        }

        [Fact]
        public void LocalizingATool_TextsSurviveSaveAndReopen()
        {
            UseTranslatorAddIn();
            var label = new LocalizedString("Speed", LocalizationProvider.GetLocalizationIndex(new[] { "Pump", "Speed" }, "Speed"));
            var text = new EventStatusDescriptor.AttributeDescriptor("Text", true, null, null);
            var events = new EventStatusDescriptor(new ParameterName("Pump.Events"), new[] { text }, new[]
            {
                new EventStatusDescriptor.EventDescriptor(1, new[] { new TextValue("Overheat") }, null),
                new EventStatusDescriptor.EventDescriptor(2, new[] { new TextValue("Dry run") }, null)
            }, null);
            var eventTexts = new LocalizedEventStatusConstantString(events, text);
            eventTexts.AssignLocalizationIndices();
            var function = new FunctionDescriptor(new ParameterName("Pump.Start"), null, 1, null, null, "Start the pump?");
            var message = LocalizedFunctionConfirmationMessage.Get(null, function);
            // The message is rebuilt with an index from the assigned add-in, made from its name
            // parts and default text.
            message = new LocalizedFunctionConfirmationMessage(message, LocalizationProvider.GetLocalizationIndex(message.Name.AsArray, message.DefaultText));

            var indices = new HashSet<string> { label.LocalizationIndex, message.LocalizationIndex };
            eventTexts.AddLocalizationIndicesTo(indices);
            string resources = Path.Combine(_dir, "Pump.wtool.Resources");
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(resources);
            LocalizationProvider.CreateLocalizations(indices);

            var saved = new MemoryStream();
            new BinaryFormatter().Serialize(saved, new object[] { label, eventTexts, message });
            // Clearing the provider after saving makes the reopened objects depend only on what is
            // set up again below.
            LocalizationProvider.Clear();

            // reopen: the tool's resources folder is set again, then a culture is chosen
            saved.Position = 0;
            var reopened = (object[])new BinaryFormatter().Deserialize(saved);
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(resources);
            // The resource set is reloaded from the folder before the culture is chosen, which is
            // the order used when reopening a tool.
            LocalizationProvider.UpdateResourceSet();
            LocalizationProvider.CurrentCulture = new CultureInfo("fr-FR");
            Assert.Equal("Vitesse", reopened[0].ToString());
            Assert.Equal("Surchauffe", ((LocalizedEventStatusConstantString)reopened[1]).GetLocalizedText(1, null).AsString());
            // Dry run has no entry in the add-in's table, so event 2 keeps its default text.
            Assert.Equal("Dry run", ((LocalizedEventStatusConstantString)reopened[1]).GetLocalizedText(2, null).AsString());
            Assert.Equal("Démarrer la pompe ?", reopened[2].ToString());
        }

        [Fact]
        public void LocalizedEnumerationsAndMessages_SurviveAJsonSaveAndReopen()
        {
            UseTranslatorAddIn();
            var enumeration = new EnumerationDescriptor("Pump.Mode", new[]
            {
                new EnumerationDescriptor.EnumerationElement("On", 1), new EnumerationDescriptor.EnumerationElement("Off", 0)
            }, "Other");
            var modes = LocalizedEnumeration.Get(new ParameterDescriptor("Pump.Mode", null, 4, AccessType.ReadWrite, false, new EnumeratedIntegerDescriptor(8, enumeration, false)));
            modes.AssignLocalizationIndices();
            var function = new FunctionDescriptor(new ParameterName("Pump.Start"), null, 1, null, null, "Start the pump?");
            var message = LocalizedFunctionConfirmationMessage.Get(null, function);
            message = new LocalizedFunctionConfirmationMessage(message, LocalizationProvider.GetLocalizationIndex(message.Name.AsArray, message.DefaultText));
            var indices = new HashSet<string> { message.LocalizationIndex };
            modes.AddLocalizationIndicesTo(indices);
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(Path.Combine(_dir, "Pump.wtool.Resources"));
            LocalizationProvider.CreateLocalizations(indices);

            var serializer = JsonSerializationService.CreateJsonSerializer(null);
            var text = new StringWriter();
            serializer.Serialize(text, new object[] { modes, message });
            // The casts below succeed only if the serializer wrote type information into the
            // object array.
            var reopened = serializer.Deserialize<object[]>(new JsonTextReader(new StringReader(text.ToString())));

            // The culture is chosen after reopening, so the German texts are looked up by the
            // indices that were restored.
            LocalizationProvider.CurrentCulture = new CultureInfo("de-DE");
            var reopenedModes = (LocalizedEnumeration)reopened[0];
            Assert.Equal(enumeration.Name, reopenedModes.Name);
            Assert.Equal("Ein, Aus : Andere", reopenedModes.ToString());
            Assert.Equal("Off", reopenedModes.GetWritableValue(reopenedModes.GetDisplayValue("Off")).AsString());
            var reopenedMessage = (LocalizedFunctionConfirmationMessage)reopened[1];
            Assert.Equal(function.Name, reopenedMessage.Name);
            Assert.Equal("Pumpe starten?", reopenedMessage.ToString());
        }
    }
}
