/*
 * Builds a tool document over a small pump SID written to a temporary compressed file, then checks
 * four graph contracts. The first is search and replace on a switchable panel view, with undo. The
 * others are deep copying of that view, enumeration mappings and threshold colours on a value
 * source, and how a parameter name synchronizer relays events. The constructor writes and opens
 * the SID, wraps it in a tool document, inserts one page and resolves the Motor.Mode descriptor.
 * Every test shares that page and descriptor. Dispose releases the tool before the SID it was
 * built on, then deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Moq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The graph contracts: search over descriptors through Node, the help child kept across a
    /// copy, and value sources with their mappings and thresholds.
    /// </summary>
    public class ToolGraphTests : IDisposable
    {
        /// <summary>
        /// One enumeration with three elements and two read/write items under Motor. Mode is tied
        /// to the enumeration, so the value-source mappings come from its element names in this
        /// order.
        /// </summary>
        private const string SidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-2"" Identifier=""PUMP-1"" ApplicationDescription=""Pump control"">
  <Enumeration Name=""Modes"">
    <Element Name=""Off"" Value=""0"" />
    <Element Name=""Auto"" Value=""1"" />
    <Element Name=""Manual"" Value=""2"" />
  </Enumeration>
  <Namespace Name=""Motor"">
    <DataItem Name=""Mode"" Access=""ReadWrite"">
      <EnumeratedInteger Size=""8"" IsSigned=""false"" Enumeration=""Modes"" />
      <CommunicationProperties Handle=""33751090"" />
    </DataItem>
    <DataItem Name=""Speed"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""true"" />
      <CommunicationProperties Handle=""33751089"" />
    </DataItem>
  </Namespace>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// xUnit makes a new instance for each test, and the GUID gives each instance its own file,
        /// so no two tests overwrite or delete each other's SID.
        /// </summary>
        private readonly string _sidPath = Path.Combine(Path.GetTempPath(), "toolkit-graph-tests-pump-" + Guid.NewGuid().ToString("N") + ".sid");
        private readonly ISidDocument _sid;
        private readonly ToolDocument _tool;
        private readonly Page _page;
        private readonly DeviceName _device;
        private readonly ParameterDescriptor _mode;

        public ToolGraphTests()
        {
            // The SID is stored in compressed form, and SidDocument is then opened from that path.
            FormattedFile.Write(_sidPath, SidXml, FormattedStream.FormatTypes.Compress);
            _sid = new SidDocument(_sidPath);
            _tool = new ToolDocument(_sid);
            _page = _tool.CurrentOnlineView.Pages.InsertNewPageAt(0);
            // The device is looked up by an empty name; Name() pairs it with a parameter name for
            // every descriptor built below.
            _device = _tool.CurrentOnlineView.GetDeviceName(string.Empty);
            // The page serves the device-to-SID map. _mode is the Motor.Mode descriptor that the
            // descriptors under test are constructed with.
            _mode = ((ToolDeviceToSidSpecificationsMaps)_page.GetService(typeof(ToolDeviceToSidSpecificationsMaps)))
                .ParameterDescriptor(Name("Motor.Mode"));
        }

        public void Dispose()
        {
            // The tool goes first because it was built on the SID, and the file is deleted only
            // after both documents are disposed.
            _tool.Dispose();
            _sid.Dispose();
            File.Delete(_sidPath);
        }

        private ToolParameterName Name(string parameterName) => new ToolParameterName(_device, new ParameterName(parameterName));

        /// <summary>
        /// Stack's constructor pushes the array in order, so the last argument ends up on top.
        /// Callers pass the view and then the page, which makes the page the nearest parent.
        /// </summary>
        private Stack<IToolGraphNode> PathTo(params IToolGraphNode[] parents) => new Stack<IToolGraphNode>(parents);

        [Fact]
        public void SearchFindsADescriptorByItsParameterNameAndReplaceRenamesItUndoably()
        {
            var panelView = new SwitchablePanelViewDescriptor(Name("Motor.Mode"), _mode);
            _page.AddChild(panelView);

            // Found through Node's ISearchable, as the search engine sees every node.
            ISearchable searchable = panelView;
            // The regex escapes the dot so it matches only a literal dot, and only the
            // ParameterName category is searched. The name callback returns the name unchanged,
            // and Single requires exactly one matching property.
            var hit = searchable.GetSearchableProperties(PathTo(_tool.CurrentOnlineView, _page))
                .Single(property => property.IsMatch(new Regex(@"Motor\.Mode"), new[] { SearchableProperty.PropertyCategory.ParameterName }, (node, name) => name));
            Assert.Same(_page, hit.NodeSearchInfo.Page);
            Assert.Same(_tool.CurrentOnlineView, hit.NodeSearchInfo.View);
            Assert.Equal(_page.DisplayName, hit.PageName);

            // The rename goes into the page's change history, which is why the single Undo below
            // restores the old name.
            hit.ReplaceText("Motor.Speed");
            Assert.Equal("Motor.Speed", panelView.ParameterName.ToString());
            // The help child follows the parameter it describes.
            Assert.Equal("Motor.Speed", panelView.HelpInformation.ToolParameterName.ParameterName.ToString());

            _page.ChangeHistory.Undo();
            Assert.Equal("Motor.Mode", panelView.ParameterName.ToString());

            // A name the device does not have is refused and changes nothing.
            var again = searchable.GetSearchableProperties(PathTo(_tool.CurrentOnlineView, _page)).OfType<ParameterNameSearchableProperty>().Single();
            Assert.Throws<ArgumentException>(() => again.ReplaceText("Motor.Nothing"));
            Assert.Equal("Motor.Mode", panelView.ParameterName.ToString());

            // A data grid row answers through its own properties, not Node's empty list.
            Node row = new DataGridEnumerationRowDescriptor(Name("Motor.Mode"), _mode, null, "Mode", null);
            // "Mode" is the text passed to the row's constructor, and that text is what FullText
            // has to equal.
            Assert.Contains(((ISearchable)row).GetSearchableProperties(PathTo(_page)), property => property.FullText == "Mode");
        }

        [Fact]
        public void ACopiedSwitchablePanelViewKeepsOneHelpChildAndMapsToItsOwnPanels()
        {
            var panelView = new SwitchablePanelViewDescriptor(Name("Motor.Mode"), _mode);
            var manual = new SwitchablePanel("Manual panel");
            panelView.AddChild(manual);
            // Only "Manual" is mapped. Any other element name falls back to DefaultPanel, as the
            // "Auto" check at the end shows.
            panelView.PanelMapping = new Dictionary<string, SwitchablePanel> { { "Manual", manual } };
            panelView.HelpInformation.Description = new Localize.LocalizedString("Pump mode");

            var copy = panelView.DeepCopy<SwitchablePanelViewDescriptor>();

            Assert.Single(copy.Children.OfType<SidHelpInformationDescriptor>());
            Assert.Equal("Pump mode", copy.HelpInformation.Description.ToString());
            // Same, not merely equal: the copied help child shares the copy's own name object
            // rather than one left over from the original.
            Assert.Same(copy.ToolParameterName, copy.HelpInformation.ToolParameterName);
            var copiedManual = copy.Panels.Single(panel => panel.Name == "Manual panel");
            // The child panel is duplicated, and the copy's mapping points at the duplicate, not
            // at the original panel.
            Assert.NotSame(manual, copiedManual);
            Assert.Same(copiedManual, copy.GetPanel("Manual"));
            Assert.Same(copy.DefaultPanel, copy.GetPanel("Auto"));
        }

        [Fact]
        public void ValueSourcesMapEnumerationValuesAndThresholdsTakeTheHighestReachedColour()
        {
            var source = new DoubleValueSourceDescriptor(_device, new ParameterName("Motor.Mode"));
            _page.AddChild(source);

            // Turning mappings on creates one entry per enumeration element, plus the else entry.
            // No further keys may be added, because the set is fixed by the enumeration.
            source.UsesMappings = true;
            Assert.Equal(new[] { "Off", "Auto", "Manual", ElseValueMapping.ElseString }, source.ValueMappings.Select(mapping => mapping.Key));
            Assert.False(source.AddingMappingsAllowed);
            source.ValueMappings.Single(mapping => mapping.Key == "Auto").Value.ConstantValue = 5;
            source.ValueMappings.Single(mapping => mapping.Key == ElseValueMapping.ElseString).Value.ConstantValue = -1;
            Assert.Equal(5, source.GetValueMappingValue("Auto", _mode).ConstantValue);
            // "Broken" is not an element name, so the lookup falls through to the else mapping and
            // returns -1.
            Assert.Equal(-1, source.GetValueMappingValue("Broken", _mode).ConstantValue);

            // Switching mappings on is one undo step.
            _page.ChangeHistory.Undo();
            Assert.False(source.UsesMappings);
            Assert.Empty(source.ValueMappings);

            var barColor = new SerializableColor(SerializableColor.KnownColor.SteelBlue);
            var red = new Threshold("Warning", Threshold.ThresholdDisplayType.ThresholdLine) { ConstantValue = 10, AboveColor = new SerializableColor(SerializableColor.KnownColor.Red) };
            var yellow = new Threshold("Limit", Threshold.ThresholdDisplayType.ThresholdLine) { ConstantValue = 20, AboveColor = new SerializableColor(SerializableColor.KnownColor.Yellow) };
            // The thresholds are checked from the higher to the lower one, carrying the reached
            // level by ref. At 15, yellow (20) is not reached, so the bar colour stays, and red
            // (10) is reached, giving red. At 25, yellow is reached first and red's 10 is below
            // it, so yellow stays.
            Func<double, SerializableColor> colourAt = value =>
            {
                // Starting at the smallest double means the first threshold that is reached always
                // counts as higher.
                double reached = double.MinValue;
                var colour = barColor;
                foreach (var threshold in new[] { yellow, red })
                {
                    colour = threshold.CheckThresholdColor(value, threshold.ConstantValue, ref reached, colour);
                }
                return colour;
            };
            Assert.Equal(barColor, colourAt(5));
            Assert.Equal(red.AboveColor, colourAt(15));
            Assert.Equal(yellow.AboveColor, colourAt(25));
        }

        [Fact]
        public void ASynchronizerAddedAgainRelaysARenameOnce()
        {
            var first = new Mock<IParameterNameSynchronizer>();
            var second = new Mock<IParameterNameSynchronizer>();
            var both = new List<IParameterNameSynchronizer> { first.Object, second.Object };
            var synchronizer = new ParameterNameSynchronizer(both);
            // The same two synchronizers are added a second time after construction, so a
            // duplicate subscription would show up as a second call.
            synchronizer.AddParameterNameSynchronizers(both);

            // Moq's Raise names the event through the += null expression and passes first.Object
            // as the event argument.
            first.Raise(s => s.SynchronizationRequsted += null, first.Object);
            // Once, not twice: the second add must not give second an extra subscription to
            // first's event.
            second.Verify(s => s.SynchronizeParameterName(first.Object), Times.Once);
        }
    }
}
