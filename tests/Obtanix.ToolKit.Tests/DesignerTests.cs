using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.Utility;
using Xunit;
using TreeNode = Obtanix.ToolDesigner.ParameterTree.TreeNode;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The designer's component building from the SID tree: the components panel's parameter tree
    /// of a device and the components it offers for a parameter (WinForms, run under xvfb-run),
    /// and the parameter tree nodes that build the controls a drag places on a page.
    /// </summary>
    public class DesignerTests : IDisposable
    {
        private const string SidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-2"" Identifier=""PUMP-1"" ApplicationDescription=""Pump control"">
  <Enumeration Name=""ModeEnum"">
    <Element Name=""Off"" Value=""0"" />
    <Element Name=""Run"" Value=""2"" />
  </Enumeration>
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""true"" />
      <CommunicationProperties Handle=""1"" />
      <Units>rpm</Units>
    </DataItem>
    <DataItem Name=""Mode"" Access=""ReadWrite"">
      <Integer Enumeration=""ModeEnum"" Size=""16"" IsSigned=""false"" />
      <CommunicationProperties Handle=""2"" />
    </DataItem>
    <DataItem Name=""Temperature"">
      <Float />
      <CommunicationProperties Handle=""3"" />
    </DataItem>
  </Namespace>
  <DataItem Name=""Clock"" Access=""ReadWrite"">
    <WGTime Type=""TimeOfDay"" />
    <CommunicationProperties Handle=""5"" />
  </DataItem>
</ServiceInterfaceDefinition>";

        private readonly string _sidPath = Path.Combine(Path.GetTempPath(), "toolkit-designer-tests-pump.sid");
        private readonly ISidDocument _sid;
        private readonly ToolDocument _tool;
        private readonly ServiceContainer _services = new ServiceContainer();

        public DesignerTests()
        {
            using (var file = new FileStream(_sidPath, FileMode.Create, FileAccess.Write))
            {
                var formatted = new FormattedStream(file, new GZipStream(file, CompressionMode.Compress), FormattedStream.FormatTypes.Compress, 1);
                var bytes = Encoding.UTF8.GetBytes(SidXml);
                formatted.Write(bytes, 0, bytes.Length);
                formatted.Close();
            }
            _sid = new SidDocument(_sidPath);
            _tool = new ToolDocument(_sid);
        }

        public void Dispose()
        {
            _tool.Dispose();
            _sid.Dispose();
            File.Delete(_sidPath);
        }

        private OnlineView View => _tool.CurrentOnlineView;

        private ToolParameterName Name(string parameter) => new ToolParameterName(View.DeviceApplications[0].Name, new ParameterName(parameter));

        private IParameterDescriptor Descriptor(string parameter) => View.DeviceApplications.Descriptor(Name(parameter));

        private TreeNode Leaf(string parameter, TreeNode parent)
        {
            var node = new ComponentBuildingTreeNodeFactory(Descriptor(parameter), Name(parameter), View.DeviceApplications, _services, null)
                .Build(new ParameterName(parameter).LastSubName, parent);
            if (node != null)
            {
                parent.Nodes.Add(node);
            }
            return node;
        }

        private static T Single<T>(IControlDescriptor descriptor) where T : IControlDescriptor
        {
            // A row of a parameter group comes in a group of its own.
            return Assert.IsType<T>(Assert.IsType<ParameterGroupDescriptor>(descriptor).Children.Single());
        }

        [Fact]
        public void ComponentsPanelShowsTheParameterTreeOfTheDeviceAndTheComponentsOfAParameter()
        {
            using (var form = new Form())
            using (var panel = new ComponentsPanel { Dock = DockStyle.Fill })
            {
                form.Controls.Add(panel);
                form.Show();
                var controller = new ComponentsPanelController(panel, panel, _tool, _services);
                controller.View = View;

                // The device of the view is picked, and its parameters stand by their name spaces.
                Assert.Same(View.DeviceApplications[0], panel.SelectedDevice);
                var tree = panel.TreeView;
                Assert.Equal(new[] { "Clock", "Motor" }, tree.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text).OrderBy(n => n));
                var motor = tree.Nodes.Cast<System.Windows.Forms.TreeNode>().Single(n => n.Text == "Motor");
                Assert.Equal(new[] { "Mode", "Speed", "Temperature" }, motor.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text).OrderBy(n => n));

                // Selecting a writable number offers its components after the fixed ones, each a
                // toolbox item of controls bound to the parameter.
                tree.SelectedNode = motor.Nodes.Cast<System.Windows.Forms.TreeNode>().Single(n => n.Text == "Speed");
                var offered = panel.AvailableComponents.Cast<ListViewItem>().ToList();
                Assert.Equal(new[] { "Pointer", "Label", "Navigation Button", "Static Image", "Offline Editor Button", "Run Button", "X-Y Chart", "Buffered Editing Panel",
                    "Text", "Text (No Grouping)", "Text - Read Only", "Text - Read Only (No Grouping)", "Text with Up/Down Buttons", "Round Gauge", "Trend Chart", "Bar Chart" },
                    offered.Select(item => item.Text));
                var text = Single<NumericViewDescriptor>(((ToolKitToolboxItem)offered[8].Tag).ControlDescriptors.Single());
                Assert.Equal(Name("Motor.Speed"), text.ToolParameterName);
                Assert.False(text.ReadOnly);
                var ungrouped = Assert.IsType<NumericViewDescriptor>(((ToolKitToolboxItem)offered[9].Tag).ControlDescriptors.Single());
                Assert.Equal("rpm", ungrouped.Units.ToString());
                Assert.True(Single<NumericViewDescriptor>(((ToolKitToolboxItem)offered[12].Tag).ControlDescriptors.Single()).AllowFastIncrement);
                Assert.Equal(offered.Count, controller.GetToolboxItems().Count);

                // A read-only number offers no editing component; a time of day offers the date
                // and time components.
                tree.SelectedNode = motor.Nodes.Cast<System.Windows.Forms.TreeNode>().Single(n => n.Text == "Temperature");
                Assert.Equal(new[] { "Text - Read Only", "Text - Read Only (No Grouping)", "Round Gauge", "Trend Chart", "Bar Chart" },
                    panel.AvailableComponents.Cast<ListViewItem>().Skip(8).Select(item => item.Text));
                tree.SelectedNode = tree.Nodes.Cast<System.Windows.Forms.TreeNode>().Single(n => n.Text == "Clock");
                var clock = panel.AvailableComponents.Cast<ListViewItem>().Skip(8).ToList();
                Assert.Equal(new[] { "DateTime", "DateTime - Read Only" }, clock.Select(item => item.Text));
                Assert.False(Single<DateTimeViewDescriptor>(((ToolKitToolboxItem)clock[0].Tag).ControlDescriptors.Single()).ReadOnly);

                controller.Dispose();
            }
        }

        [Fact]
        public void DraggingAFolderBuildsTheDefaultControlsOfItsParametersForAPage()
        {
            var motor = new ComponentBuildingFolderTreeNodeFactory(View, null).Build("Motor", null);
            var speed = Leaf("Motor.Speed", motor);
            Leaf("Motor.Mode", motor);
            var temperature = Leaf("Motor.Temperature", motor);

            // A drag takes the matching parameters of the selected folder, in name order, each once
            // though the parameter is selected too.
            temperature.MatchesCriteria = false;
            motor.IsSelected = true;
            speed.IsSelected = true;
            var item = (ToolKitToolboxItem)((ComponentBuildingParameterTreeNode)speed).GetDraggableObject().GetData(typeof(ToolKitToolboxItem));
            Assert.Equal(new[] { Name("Motor.Mode"), Name("Motor.Speed") }, item.ParameterDescriptors.Keys);
            var mode = Single<EnumerationViewDescriptor>(item.ControlDescriptors[0]);
            Assert.False(mode.ReadOnly);
            var speedView = Single<NumericViewDescriptor>(item.ControlDescriptors[1]);
            Assert.Same(item.ParameterDescriptors[Name("Motor.Speed")], Descriptor("Motor.Speed"));

            // Placed on a page of the tool, the numeric view finds its parameter in the SID.
            var page = View.Pages.InsertNewPageAt(0);
            foreach (var descriptor in new ToolKitToolboxItem(item).ControlDescriptors)
            {
                page.AddChild(descriptor);
            }
            var placed = Single<NumericViewDescriptor>((IControlDescriptor)page.Children.Last());
            Assert.NotSame(speedView, placed);
            var maps = (ToolDeviceToSidSpecificationsMaps)placed.GetService(typeof(ToolDeviceToSidSpecificationsMaps));
            Assert.Equal("rpm", maps.ParameterDescriptor(placed.ToolParameterName).Units);
            Assert.False(placed.IsShared);

            // The trend chart offered for the parameter logs to a data log of the tool's data
            // logging.
            using (var dataLogging = new DataLogProvider(_tool, null))
            {
                _services.AddService(typeof(DataLogProvider), dataLogging);
                var trend = ((ComponentBuildingParameterTreeNode)speed).ComponentListItemViewModels.Single(entry => entry.ComponentName == NumericNode.TrendChartIdentifier);
                var chart = Assert.IsType<TrendChartDescriptor>(trend.ToolboxItem.ControlDescriptors.Single());
                Assert.Contains(chart.DataLog, dataLogging.DataLogs);
                Assert.Equal(Name("Motor.Speed"), chart.Plots.Single().ToolParameterName);
            }
        }

        [Fact]
        public void DraggingFromTheComponentsTreeBuildsTheControlsOfTheParametersTheViewFinds()
        {
            // A name the view no longer finds (its device application changed) gets no control.
            var item = ToolKitToolboxItemFactory.CreateToolboxItem(
                new List<ToolParameterName> { Name("Motor.Temperature"), Name("Motor.Gone"), Name("Clock") }, View, _services);

            Assert.Equal(new[] { Name("Motor.Temperature"), Name("Clock") }, item.ParameterDescriptors.Keys);
            var temperature = Single<NumericViewDescriptor>(item.ControlDescriptors[0]);
            Assert.True(temperature.ReadOnly);
            Assert.True(temperature.UpdateContinuously);
            Assert.False(Single<DateTimeViewDescriptor>(item.ControlDescriptors[1]).ReadOnly);
        }
    }
}
