/*
 * Tests the tool-validation rules, the CSV export of their findings, and the generation and schema
 * checking of the tool specification XML, all against a tool document built over a PumpSid. xUnit
 * creates a new instance for each test, so every test gets its own tool whose online view has a
 * page named "Overview" inserted at index 0. AddToggleButton places buttons bound to Motor.Speed
 * on that page. The tests then run rules with Validate and sort the findings by RuleType, or
 * export them and scan the CSV lines. Dispose releases the tool first and then the sid whose
 * document it was built on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.ToolValidation;
using Obtanix.ToolKitCore.ToolValidation.Export;
using Obtanix.ToolKit.ToolSpecification;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class ValidationTests : IDisposable
    {
        private readonly PumpSid _sid = new PumpSid();
        private readonly ToolDocument _tool;
        private readonly Page _page;
        private readonly ToolParameterName _speed;

        public ValidationTests()
        {
            _tool = new ToolDocument(_sid.Document);
            var view = _tool.CurrentOnlineView;
            // Every button added by AddToggleButton binds to this one device parameter, which is
            // why two buttons on a page count as duplicates.
            _speed = new ToolParameterName(view.GetDeviceName(string.Empty), new ParameterName("Motor.Speed"));
            // Inserting at index 0 is what the specification test later finds as the page's Index
            // attribute.
            _page = view.Pages.InsertNewPageAt(0);
            _page.Name = new LocalizedString("Overview");
        }

        public void Dispose()
        {
            _tool.Dispose();
            _sid.Dispose();
        }

        /// <summary>
        /// Each button gets a fixed 120 by 24 size, and its TrueText is the entry reference that
        /// findings and CSV rows show, such as 'Run'. The tests show that a negative x is reported
        /// as an invalid location and x = 1 is not.
        /// </summary>
        private ToggleButtonDescriptor AddToggleButton(string text, double x, double y)
        {
            var button = new ToggleButtonDescriptor(_speed) { TrueText = new LocalizedString(text) };
            button.Location = new SerializablePoint(x, y);
            button.Size = new SerializableSize(120, 24);
            _page.AddChild(button);
            return button;
        }

        /// <summary>
        /// All four rules get true for both flags; the second test shows that a rule whose third
        /// flag is false leaves no report in the CSV.
        /// </summary>
        private ToolValidationRule[] AllRules()
        {
            return new ToolValidationRule[]
            {
                new DuplicatedPageParametersToolValidationRule(_tool, true, true),
                new InvalidLocationToolValidationRule(_tool, true, true),
                new MultipleIdentifiersToolValidationRule(_tool, true, true),
                new SidParametersNotUsedToolValidationRule(_tool, true, true),
            };
        }

        [Fact]
        public void AToolIsValidatedAndItsFindingsAreExportedToCsv()
        {
            AddToggleButton("Start", 10, 10);
            // x = -15 puts "Run" off the page, while "Start" at (10, 10) stays on it.
            AddToggleButton("Run", -15, 40);

            var rules = AllRules();
            // The findings of all rules are flattened into one list, so each result's RuleType is
            // the only way to tell them apart.
            var results = rules.SelectMany(rule => rule.Validate()).ToList();

            // Both buttons on the page show Motor.Speed; the second one sits off the page.
            var duplicates = results.Where(r => r.RuleType == typeof(DuplicatedPageParametersToolValidationRule)).ToList();
            // Each of the two buttons gets a finding. The group name joins the page name and the
            // device-qualified parameter with " | ".
            Assert.Equal(2, duplicates.Count);
            Assert.All(duplicates, r => Assert.Equal("Overview | Device:Motor.Speed", r.GroupName));
            Assert.All(duplicates, r => Assert.Equal("Online View", r.MainGroupName));
            var misplaced = Assert.Single(results, r => r.RuleType == typeof(InvalidLocationToolValidationRule));
            Assert.Contains("'Run'", misplaced.ValidationMessage);
            Assert.True(misplaced.CanNavigate);
            // Temperature is used by no component of either view; Speed is used on the online view only.
            var unused = results.Where(r => r.RuleType == typeof(SidParametersNotUsedToolValidationRule)).Select(r => r.ValidationMessage).ToList();
            Assert.Contains("Sid parameter 'Motor.Temperature' not found.", unused);
            Assert.Equal(3, unused.Count);

            string csv;
            using (var stream = new MemoryStream())
            {
                // The exporter is disposed before the stream's bytes are read below, so reading
                // starts only after the export is finished.
                using (var exporter = new ToolValidationResultsCsvExporter())
                {
                    exporter.Export(stream, "Pump", rules, results);
                }
                csv = Encoding.UTF8.GetString(stream.ToArray());
            }
            // Splitting on both CRLF and LF lets the checks hold for either line ending.
            var lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Assert.Equal(3, lines.Count(l => l.StartsWith("Report info : ")));
            Assert.Contains("Service Tool Name : Pump", lines);
            Assert.Contains("Entry reference,Page,Parameter name,Validation message", lines);
            // A component row holds the entry reference, then the view and page joined as one
            // field, then the parameter, then the message.
            Assert.Contains(lines, l => l.StartsWith("Run,Online View | Overview,Device:Motor.Speed,"));
            Assert.Contains(lines, l => l.StartsWith("Run,Online View | Overview,") && l.Contains("Invalid 'Run' component location"));
            // A row for an unused parameter carries view, device and specification as one
            // reference, with the message in the very next field.
            Assert.Contains(lines, l => l.StartsWith("Online View | Device | Pump Version-2,Sid parameter 'Motor.Temperature' not found."));
        }

        [Fact]
        public void RulesStartAfreshOnEachRunAndOnlyShownRulesWithFindingsAreExported()
        {
            var button = AddToggleButton("Start", -1, 10);
            var invalidLocation = new InvalidLocationToolValidationRule(_tool, true, true);
            // A second run still yields one finding, so findings from an earlier run are not
            // carried over.
            Assert.Single(invalidLocation.Validate());
            Assert.Single(invalidLocation.Validate());

            // Moving the button to x = 1 puts it back on the page, and the next run finds nothing.
            button.Location = new SerializablePoint(1, 10);
            Assert.Empty(invalidLocation.Validate());

            var hidden = new SidParametersNotUsedToolValidationRule(_tool, true, false);
            var results = hidden.Validate().ToList();
            Assert.NotEmpty(results);
            string csv;
            using (var stream = new MemoryStream())
            {
                // The hidden rule has findings and the location rule now has none, so the export
                // writes no report header at all.
                new ToolValidationResultsCsvExporter().Export(stream, "Pump", new ToolValidationRule[] { hidden, invalidLocation }, results);
                csv = Encoding.UTF8.GetString(stream.ToArray());
            }
            Assert.DoesNotContain("Report info", csv);
        }

        [Fact]
        public void ASpecificationWithoutItsSidFileRaisesTheSidWarning()
        {
            using (var rule = new SidParametersNotUsedToolValidationRule(_tool, true, true))
            {
                var warnings = new List<string>();
                // The handlers record only the order in which the two events fire.
                rule.WarningAdded += warning => warnings.Add("added");
                rule.WarningRemoved += warning => warnings.Add("removed");

                // Single throws unless the view has exactly one device-to-specification map.
                var sidMap = _tool.CurrentOnlineView.ToolDeviceToSidSpecificationsMaps.Single().DefaultSidDescriptionToSidDocumentMap;
                // Clearing the SID document raises WarningAdded, and restoring it raises
                // WarningRemoved, in that order.
                sidMap.SidDocument = null;
                sidMap.SidDocument = _sid.Document;

                Assert.Equal(new[] { "added", "removed" }, warnings);
            }
        }

        [Fact]
        public void TheToolSpecificationIsExportedAsXmlThatMatchesItsSchema()
        {
            AddToggleButton("Start", 10, 10);

            // The second argument chooses the schema version; 7 fails below because its schema
            // file is missing.
            var specification = ToolSpecificationGenerator.Generate(_tool, 0);

            // The XPath requires the page's name together with Index 0, the position it was
            // inserted at.
            var button = specification.SelectSingleNode("/ServiceTool/OnlineView[@Name='Online View']/Page[@Name='Overview'][@Index='0']/ToggleButton");
            Assert.Equal("Device:Motor.Speed", button.Attributes["SidParamName"].Value);
            Assert.Equal("Start", button.Attributes["TrueText"].Value);
            // Coordinates are written with two decimals each, separated by a comma and a space.
            Assert.Equal("10.00, 10.00", button.Attributes["Location"].Value);
            var device = specification.SelectSingleNode("/ServiceTool/OnlineView/DeviceApplication");
            Assert.Equal("Pump Version-2", device.Attributes["Specification"].Value);
            Assert.Equal("Pump control", device.Attributes["Description"].Value);
            Assert.NotNull(specification.SelectSingleNode("/ServiceTool/SettingsView"));
        }

        [Fact]
        public void ASpecificationOutsideItsSchemaOrOfAnUninstalledVersionIsRefused()
        {
            var specification = ToolSpecificationGenerator.Generate(_tool, 3);
            var view = (XmlElement)specification.SelectSingleNode("/ServiceTool/OnlineView");
            // Removing the Name attribute and appending an unknown Gauge element each break the
            // schema, and the message has to mention both.
            view.RemoveAttribute("Name");
            view.AppendChild(specification.CreateElement("Gauge"));

            // Assert.Throws requires the exact type Exception, not a subclass.
            var error = Assert.Throws<Exception>(() => new XmlSchemaValidator(3, new XmlSchemaFileService()).Validate(specification));
            Assert.StartsWith("Document validation against schema failed", error.Message);
            Assert.Contains("'Name'", error.Message);
            Assert.Contains("Gauge", error.Message);

            // Version 7 fails already during generation, since its schema file cannot be found.
            error = Assert.Throws<Exception>(() => ToolSpecificationGenerator.Generate(_tool, 7));
            Assert.Contains("ToolSpecSchema07.xsd not found", error.Message);
        }
    }
}
