/*
 * Tests SID Builder's project workflow end to end, driving SidProjectDocument as its File menu and
 * panels would, on objects that gcc compiles from Data/plant.c. Each test gets its own temporary
 * directory, created in the constructor and deleted recursively in Dispose. CompileObject builds
 * the object file, optionally with a preprocessor define that yields a changed variant.
 * AddParameters and SaveNewProject stand in for dropping items on the Parameters panel and saving
 * a first project. The tests then create, validate, save, reopen, merge, convert a legacy spec,
 * write a SID file and edit through the property grid, checking the descriptors and messages that
 * result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using Xunit;
using EnumeratedIntegerDescriptor = Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor;

namespace Obtanix.SidBuilder.Tests
{
    /// <summary>
    /// The jobs of SID Builder's File menu, driven through SidProjectDocument as SidBuilderForm
    /// drives it, on objects that gcc -g builds from Data/plant.c.
    /// </summary>
    public class SidProjectTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh directory
        /// under the temp path, made unique by a GUID without dashes.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "SidBuilderTests." + Guid.NewGuid().ToString("N"));

        public SidProjectTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Deletes recursively, so compiled objects, project files, backups and written SID
            // files all go with the directory.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Compiles plant.c with debug info into an object in the test directory. The defines text
        /// is inserted verbatim, so "-DCHANGED" produces the changed object that the merge tests
        /// use.
        /// </summary>
        private string CompileObject(string name, string defines = "")
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "plant.c");
            string output = Path.Combine(_dir, name);
            var gcc = Process.Start(new ProcessStartInfo("gcc", $"-g -c {defines} \"{source}\" -o \"{output}\"")
                                    { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read to the end before waiting. Waiting first could block if gcc
            // filled the redirected pipe.
            string errors = gcc.StandardError.ReadToEnd();
            gcc.WaitForExit();
            // The captured compiler errors become the assertion message, so a failed build shows
            // why.
            Assert.True(gcc.ExitCode == 0, errors);
            return output;
        }

        /// <summary>What the Parameters panel does when object file items are dropped on it.</summary>
        private static void AddParameters(SidProjectDocument project, params string[] names)
        {
            SidSpecDocument spec = project.SidSpecDocument;
            foreach (string name in names)
            {
                // Takes the descriptor that the object file offers under this name, casts it to
                // ParameterDescriptor and wraps it in a spec item bound to the spec document,
                // which is what a drop on the panel produces.
                var item = new SpecItemDescriptor((ParameterDescriptor)project.AllItemsSidDocument.ParameterDescriptors[new ParameterName(name)], spec);
                spec.ParameterDescriptors.Add(item.Name, item);
            }
            // The spec is marked changed once, after all items are added, as the panel does.
            spec.HasChanged = true;
        }

        /// <summary>
        /// Builds a new project (null project path), adds five items including a record member and
        /// an enumeration, and sets the description that validation requires. It then saves to
        /// Plant.wsid_prj in the test directory and returns that path.
        /// </summary>
        private string SaveNewProject(string objectFile)
        {
            var project = SidProjectDocument.Create(null, objectFile, new List<string>());
            AddParameters(project, "Speed", "Gain", "Mode", "TankLimits.Low", "ApplicationId");
            project.SidSpecDocument.ApplicationDescription = "Plant controller";
            string projectFile = Path.Combine(_dir, "Plant.wsid_prj");
            project.SaveAs(projectFile);
            return projectFile;
        }

        [Fact]
        public void NewProjectFromElfObjectListsItsVariables()
        {
            // A null project path means no spec exists yet, so the project starts empty and
            // IsNewSpec is true.
            var project = SidProjectDocument.Create(null, CompileObject("plant.elf"), new List<string>());

            Assert.True(project.IsNewSpec);
            ISidDocument items = project.AllItemsSidDocument;
            Assert.Equal("PlantApp_1.0", items.Identifier.ToString());
            var speed = (ParameterDescriptor)items.ParameterDescriptors[new ParameterName("Speed")];
            var speedType = (IntegerDescriptor)speed.DataTypeDescriptor;
            Assert.Equal(32, speedType.Size);
            Assert.True(speedType.IsSigned);
            Assert.Equal("1500", speed.InitialValue.AsString());
            // Record members and array elements are listed as items of their own, named with a dot
            // (TankLimits.Low) or an index (Table[1]).
            Assert.Equal("-10", ((ParameterDescriptor)items.ParameterDescriptors[new ParameterName("TankLimits.Low")]).InitialValue.AsString());
            Assert.Equal("2", ((ParameterDescriptor)items.ParameterDescriptors[new ParameterName("Table[1]")]).InitialValue.AsString());
            Assert.IsType<FloatDescriptor>(((ParameterDescriptor)items.ParameterDescriptors[new ParameterName("Gain")]).DataTypeDescriptor);
            var mode = (EnumeratedIntegerDescriptor)((ParameterDescriptor)items.ParameterDescriptors[new ParameterName("Mode")]).DataTypeDescriptor;
            // The enumeration keeps its elements in declaration order, and the initial value is
            // shown by element name rather than by number.
            Assert.Equal(new[] { "PumpOff", "PumpManual", "PumpAuto" }, mode.Enumeration.Elements.Select(e => e.Name));
            Assert.Equal("PumpAuto", ((ParameterDescriptor)items.ParameterDescriptors[new ParameterName("Mode")]).InitialValue.AsString());
        }

        [Fact]
        public void SaveValidatesBumpsVersionKeepsBackupAndReopens()
        {
            string objectFile = CompileObject("plant.elf");
            var project = SidProjectDocument.Create(null, objectFile, new List<string>());
            AddParameters(project, "Speed", "Mode");

            // A project without an application description is refused.
            var messages = new Messages();
            // IsValid reports into the IUserMessages sink. The only setting missing at this point
            // is the application description, whose error text is checked verbatim.
            Assert.False(project.IsValid(messages));
            Assert.Contains("Application Properties: Application description has not been set.", messages.Errors);

            project.SidSpecDocument.ApplicationDescription = "Plant controller";
            Assert.True(project.IsValid(new Messages()));
            string projectFile = Path.Combine(_dir, "Plant.wsid_prj");
            project.SaveAs(projectFile);
            Assert.False(project.HasChanged);
            // The first SaveAs leaves the project unchanged, at spec version 1.
            Assert.Equal(1, project.SidSpecVersion);

            // Save after an edit, as File > Save does it.
            AddParameters(project, "Gain");
            // File > Save bumps the version before writing, so after this pair the version is 2.
            project.IncrementSidSpecVersion();
            project.Save();
            Assert.Equal(2, project.SidSpecVersion);
            // The previous file is kept next to the project with a ".backup" suffix, so opening
            // that backup still gives version 1.
            Assert.Equal(1, SidProjectDocument.Create(projectFile + ".backup", objectFile, new List<string>()).SidSpecVersion);

            var reopened = SidProjectDocument.Create(projectFile, objectFile, new List<string>());
            Assert.False(reopened.IsNewSpec);
            Assert.False(reopened.HasChanged);
            Assert.Equal(2, reopened.SidSpecVersion);
            Assert.Equal("Plant controller", reopened.SidSpecDocument.ApplicationDescription);
            // The keys are sorted before comparing, because the test does not rely on the order in
            // which the dictionary returns them.
            Assert.Equal(new[] { "Gain", "Mode", "Speed" }, reopened.SidSpecDocument.ParameterDescriptors.Keys.Select(n => n.DisplayName).OrderBy(n => n));
        }

        [Fact]
        public void CreateSidWritesAFileThatObtanixSidReadsBack()
        {
            string objectFile = CompileObject("plant.elf");
            string projectFile = SaveNewProject(objectFile);
            var project = SidProjectDocument.Create(projectFile, objectFile, new List<string>());

            // Writing the SID returns the path it chose. The next assertion shows the name comes
            // from the application identifier and the file sits in the project's directory.
            string sidFile = project.WriteToSidFile();

            Assert.Equal(Path.Combine(_dir, "PlantApp_1.0.sid"), sidFile);
            // SidDocument is disposable and is read back inside using, so the file is released
            // before Dispose deletes the directory.
            using (var sid = new SidDocument(sidFile))
            {
                Assert.Equal("Plant Version-1", sid.Specification);
                Assert.Equal("PlantApp_1.0", sid.Identifier.ToString());
                Assert.Equal("Plant controller", sid.ApplicationDescription);
                var speed = (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Speed")];
                Assert.Equal(32, ((IntegerDescriptor)speed.DataTypeDescriptor).Size);
                Assert.Equal("1500", speed.InitialValue.AsString());
                Assert.IsType<FloatDescriptor>(((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Gain")]).DataTypeDescriptor);
                Assert.Equal("-10", ((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("TankLimits.Low")]).InitialValue.AsString());
                var mode = (EnumeratedIntegerDescriptor)((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Mode")]).DataTypeDescriptor;
                Assert.Equal(new[] { "PumpOff", "PumpManual", "PumpAuto" }, mode.Enumeration.Elements.Select(e => e.Name));
                // Besides the element names, the numeric value stored for PumpAuto is checked, so
                // the SID holds the enumeration values as well as the labels.
                Assert.Equal(2, mode.Enumeration.Elements.Single(e => e.Name == "PumpAuto").Value);
                Assert.Equal("PumpAuto", ((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("Mode")]).InitialValue.AsString());
            }
        }

        [Fact]
        public void MergeWithChangedObjectRemovesMissingItemsAndTakesNewTypes()
        {
            string projectFile = SaveNewProject(CompileObject("plant.elf"));
            var messages = new List<string>();

            // Reopening a saved project against a different object merges the two. Each difference
            // is reported as a line in the messages list, and the project is marked changed
            // because the merge altered the spec.
            var project = SidProjectDocument.Create(projectFile, CompileObject("changed.elf", "-DCHANGED"), messages);

            Assert.True(project.HasChanged);
            Assert.Contains("Item: Speed was not found in the object file and was removed.", messages);
            Assert.Contains("Item: Gain: data type was replaced by object file's data type.", messages);
            Assert.False(project.SidSpecDocument.ParameterDescriptors.ContainsKey(new ParameterName("Speed")));
            // Gain's type is now the integer type from the changed object, replacing the float
            // that was saved.
            Assert.IsType<IntegerDescriptor>(project.SidSpecDocument.ParameterDescriptors[new ParameterName("Gain")].DataTypeDescriptor);
        }

        /// <summary>
        /// An event status from the object file (an array of records, one member an enumeration)
        /// is kept as it was when the project is reopened with the same object file.
        /// </summary>
        [Fact]
        public void ReopeningWithTheSameObjectKeepsEventStatusWithoutWarnings()
        {
            string objectFile = CompileObject("plant.elf");
            var project = SidProjectDocument.Create(null, objectFile, new List<string>());
            AddParameters(project, "Speed");
            var events = new Specification.Descriptors.EventStatusDescriptor((Obtanix.Sid.Descriptors.EventStatusDescriptor)project.AllItemsSidDocument.EventStatusDescriptors[new ParameterName("Events")])
                         { StateCommunicationParameterName = new ParameterName("Speed") };
            events.Events.Add(new Specification.Descriptors.EventDescriptor { Identifier = 1 });
            project.SidSpecDocument.EventStatusDescriptors.Add(events.Name, events);
            project.SidSpecDocument.ApplicationDescription = "Plant controller";
            string projectFile = Path.Combine(_dir, "Plant.wsid_prj");
            project.SaveAs(projectFile);

            var messages = new List<string>();
            var reopened = SidProjectDocument.Create(projectFile, objectFile, messages);

            // No messages at all means the merge found the saved event status identical to the
            // object file's one.
            Assert.Empty(messages);
            Assert.False(reopened.HasChanged);
            var attributes = ((Specification.Descriptors.EventStatusDescriptor)reopened.SidSpecDocument.EventStatusDescriptors[new ParameterName("Events")]).Attributes;
            // The record's members come back in order, Code before Mode.
            Assert.Equal(new[] { "Code", "Mode" }, attributes.Select(a => a.Name));
        }

        [Fact]
        public void LegacySidSpecOpensAndIsSavedAsProject()
        {
            string objectFile = CompileObject("plant.elf");
            string legacyFile = Path.Combine(_dir, "Plant.sid_spec");
            // The legacy spec holds two DataItems: Speed, a signed 32-bit integer with initial
            // value and units, and Gain, a float.
            WriteLegacySidSpec(legacyFile,
                "<SIDSpec><DataItem><Name>Speed</Name><Access>ReadWrite</Access><DataType><Integer>SignedInteger32</Integer></DataType>"
                + "<InitialValue>1500</InitialValue><Units>rpm</Units></DataItem>"
                + "<DataItem><Name>Gain</Name><Access>ReadWrite</Access><DataType><Real>Float</Real></DataType></DataItem></SIDSpec>");

            var project = SidProjectDocument.Create(legacyFile, objectFile, new List<string>());

            // Units, which the object file does not provide, are taken over from the legacy spec.
            Assert.Equal("rpm", project.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")].Units);
            Assert.IsType<FloatDescriptor>(project.SidSpecDocument.ParameterDescriptors[new ParameterName("Gain")].DataTypeDescriptor);
            project.SidSpecDocument.ApplicationDescription = "Plant controller";
            string projectFile = Path.Combine(_dir, "Plant.wsid_prj");
            project.SaveAs(projectFile);
            // Reopening the saved project finds both converted items, so the legacy content
            // survives as a normal project.
            Assert.Equal(2, SidProjectDocument.Create(projectFile, objectFile, new List<string>()).SidSpecDocument.ParameterDescriptors.Count);
        }

        /// <summary>The Parameters panel's property grid edits an item's values as text.</summary>
        [Fact]
        public void PropertyGridEditsInitialValueAndLimitsAsText()
        {
            var project = SidProjectDocument.Create(null, CompileObject("plant.elf"), new List<string>());
            AddParameters(project, "Speed", "Mode");
            project.SidSpecDocument.ApplicationDescription = "Plant controller";
            SpecItemDescriptor speed = project.SidSpecDocument.ParameterDescriptors[new ParameterName("Speed")];
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(speed);
            // Mimics a property grid edit: it requires the property to be writable, converts the
            // text with the property's own converter and sets the result.
            void Edit(object item, string property, string text)
            {
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(item)[property];
                Assert.False(descriptor.IsReadOnly);
                descriptor.SetValue(item, descriptor.Converter.ConvertFromString(text));
            }

            Edit(speed, "InitialValue", "1200");
            Edit(speed, "Minimum", "-100");
            // The Maximum limit accepts a parameter name as text, and "Gain" becomes a reference
            // to that parameter rather than a constant.
            Edit(speed, "Maximum", "Gain");
            Edit(project.SidSpecDocument.ParameterDescriptors[new ParameterName("Mode")], "InitialValue", "PumpManual");

            Assert.Equal("1200", speed.InitialValue.AsString());
            Assert.Equal("-100", speed.Minimum.ConstantValue.AsString());
            // A constant limit entered as text is stored as inclusive.
            Assert.True(speed.Minimum.Inclusive);
            Assert.Equal(new ParameterName("Gain"), speed.Maximum.ParameterName);
            // Converting the limit back to text gives the parameter name, so the grid shows what
            // was typed.
            Assert.Equal("Gain", properties["Maximum"].Converter.ConvertToString(speed.Maximum));
            Assert.True(project.IsValid(new Messages()));
            // Empty text clears the initial value to null rather than storing an empty value.
            Edit(speed, "InitialValue", "");
            Assert.Null(speed.InitialValue);
        }

        /// <summary>A computed parameter goes with its base parameter when the object file drops it.</summary>
        [Fact]
        public void MergeRemovesComputedParameterWhoseBaseLeftTheObject()
        {
            var project = SidProjectDocument.Create(null, CompileObject("plant.elf"), new List<string>());
            AddParameters(project, "Speed");
            // A computed parameter whose expression uses Speed. The changed object drops Speed
            // (see the merge test above), so reopening against it must remove SpeedCalc as well.
            var speedCalc = new ComputedParameterDescriptor("SpeedCalc", Specification.AccessType.ReadWrite, 0, 0, null, null, null, null, null, 0, new Specification.Descriptors.ExpressionDescriptor("Speed"));
            project.SidSpecDocument.ComputedParamDescriptors.Add(speedCalc.Name, speedCalc);
            project.SidSpecDocument.ApplicationDescription = "Plant controller";
            string projectFile = Path.Combine(_dir, "Plant.wsid_prj");
            project.SaveAs(projectFile);

            var reopened = SidProjectDocument.Create(projectFile, CompileObject("changed.elf", "-DCHANGED"), new List<string>());

            Assert.False(reopened.SidSpecDocument.ComputedParamDescriptors.Contains(speedCalc.Name));
        }

        [Fact]
        public void MultiParamArrayElementReadsWithHandleBeforeName()
        {
            var document = new System.Xml.XmlDocument();
            // The attributes are deliberately ordered Handle before Name, to show the reader does
            // not depend on attribute order.
            document.LoadXml("<MultiParamArrayElement Handle=\"7\" Name=\"Gain\" />");

            var element = new MultiParamArrayElementDescriptor(1, document.DocumentElement);

            Assert.Equal(new ParameterName("Gain"), element.Name);
            // The handle is read as an unsigned value, hence the 7u.
            Assert.Equal(7u, element.CommunicationProperties.ServlinkHandle);
        }

        [Fact]
        public void UnreadableProjectFileIsReportedAsInvalid()
        {
            string projectFile = Path.Combine(_dir, "Broken.wsid_prj");
            File.WriteAllText(projectFile, "not a project");
            string objectFile = CompileObject("plant.elf");

            // A project file that is not XML makes Create throw the parser's XmlException instead
            // of returning a document.
            Assert.Throws<System.Xml.XmlException>(() => SidProjectDocument.Create(projectFile, objectFile, new List<string>()));
        }

        /// <summary>
        /// Keeps error texts so tests can search them, counts warnings without keeping them and
        /// drops information messages. ContainsMessages is true when there is any error or warning.
        /// </summary>
        private class Messages : IUserMessages
        {
            public readonly List<string> Errors = new List<string>();
            private int _warnings;
            public void AddError(string message) { Errors.Add(message); }
            public void AddWarning(string message) { _warnings++; }
            public void AddInformation(string message) { }
            public void ClearMessages() { Errors.Clear(); _warnings = 0; }
            public bool ContainsMessages { get { return Errors.Count + _warnings > 0; } }
            public int ErrorCount { get { return Errors.Count; } }
            public int WarningCount { get { return _warnings; } }
        }

        /// <summary>A legacy .sid_spec is a zip archive holding the XML, deflated.</summary>
        private static void WriteLegacySidSpec(string path, string xml)
        {
            // The archive is created over a new file with a single entry, Plant.xml. The writer is
            // disposed first, flushing the entry before the archive closes and writes its
            // directory.
            using (var zip = new System.IO.Compression.ZipArchive(File.Create(path), System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Plant.xml").Open()))
            {
                writer.Write(xml);
            }
        }
    }
}
