using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Opens the WinForms panels and dialogs of the ToolKit on a tool and drives them as a user
    /// would; each one reads its images and icons from Properties.Resources. Needs a display (CI
    /// runs the tests under xvfb-run).
    /// </summary>
    public class FormsTests : IDisposable
    {
        private readonly NullSidDocument _sid = TestSid.Create();
        private readonly ToolDocument _tool;

        public FormsTests()
        {
            _tool = new ToolDocument(_sid);
        }

        public void Dispose()
        {
            _tool.Dispose();
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Runs the actions on the first modal form of type T once it is shown (from the message
        /// loop of its ShowDialog), then closes it.
        /// </summary>
        private static void WhenShown<T>(Action<T> actions) where T : Form
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                Application.Idle -= idle;
                try
                {
                    actions(form);
                }
                finally
                {
                    form.Close();
                }
            };
            Application.Idle += idle;
        }

        [Fact]
        public void PanelsAndDialogsOpen()
        {
            var pages = _tool.CurrentOnlineView.Pages;
            pages.InsertNewPageAt(0);

            using (var host = new Form())
            {
                var panels = new Control[]
                {
                    new ColorizableGroupPanel { HeaderText = "Pages" },
                    new ToolPageExplorer(),
                    new PageHistorySelectionPanel(),
                    new ToolPropertiesEditorPanel(),
                    new DelimitedNameTreeView(),
                    new PageToolStrip(),
                    new PageMenuStrip(),
                    new PageHistoryToolStrip()
                };
                host.Controls.AddRange(panels);
                host.Show();
                Application.DoEvents();
            }

            using (var dialog = new EditLocalizedNameDialog("Page Name", pages.GetPage(0).Name))
            {
                dialog.Show();
                Application.DoEvents();
                Assert.Equal("Page Name", dialog.Text);
                Assert.Same(pages.GetPage(0).Name, dialog.LocalizedName);
            }
        }

        /// <summary>
        /// Typing in the panel's boxes renames the tool and sets its version and description; the
        /// panel starts from the tool's own values.
        /// </summary>
        [Fact]
        public void ToolPropertiesPanelEditsTheTool()
        {
            _tool.ToolName = new LocalizedString("Pump tool");
            using (var host = new Form())
            {
                var panel = new ToolPropertiesEditorPanel();
                host.Controls.Add(panel);
                host.Show();
                using (new ToolPropertiesEditorPanelController(panel, _tool, host))
                {
                    Assert.Equal("Pump tool", Find<TextBox>(panel, "_tooNameTextBox").Text);

                    Find<TextBox>(panel, "_tooNameTextBox").Text = "Valve tool";
                    Find<TextBox>(panel, "_versionTextBox").Text = "2.1";
                    Find<TextBox>(panel, "_descriptionTextBox").Text = "Tunes the valve";

                    Assert.Equal("Valve tool", _tool.ToolName.ToString());
                    Assert.Equal("2.1", _tool.Version.ToString());
                    Assert.Equal("Tunes the valve", _tool.Description.ToString());
                }
            }
        }

        /// <summary>
        /// In design mode the page explorer lists the view's pages, inserts a page after the
        /// selected one and moves it down; in run mode the page tool strip steps to the next page.
        /// </summary>
        [Fact]
        public void PageExplorerAndToolStripEditAndStepThroughThePages()
        {
            var pages = _tool.CurrentOnlineView.Pages;
            Page overview = pages.InsertNewPageAt(0);
            Page motor = pages.InsertNewPageAt(1);
            overview.Name = new LocalizedString("Overview");
            motor.Name = new LocalizedString("Motor");

            using (var host = new Form())
            {
                var explorer = new ToolPageExplorer();
                var strip = new PageToolStrip();
                host.Controls.Add(explorer);
                host.Controls.Add(strip);
                host.Show();

                var design = new PageCollectionUIController(host, explorer) { IsDesignMode = true };
                design.Pages = pages;
                var run = new PageCollectionUIController(host, strip) { IsDesignMode = false };
                run.Pages = pages;
                var requested = new List<Page>();
                design.ViewPageRequested += requested.Add;
                run.ViewPageRequested += requested.Add;

                var list = Find<ListView>(explorer, "_pagesListView");
                Assert.Equal(new[] { "Overview", "Motor" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

                design.SelectedPage = overview;
                var newPage = Find<ImageLinkLabel>(explorer, "_newPageLinkLabel");
                Assert.True(newPage.Enabled);
                Click(newPage);
                Assert.Equal(3, pages.PageCount);
                Page inserted = pages.GetPage(1);
                Assert.Same(inserted, requested.Last());
                Assert.Equal(inserted.Guid, explorer.SelectedPage);

                var moveDown = Find<ImageLinkLabel>(explorer, "_movePageDownLinkLabel");
                Assert.True(moveDown.Enabled);
                Click(moveDown);
                Assert.Same(inserted, pages.GetPage(2));
                Assert.Same(motor, pages.GetPage(1));

                run.SelectedPage = overview;
                strip.Items["_nextToolStripButton"].PerformClick();
                Assert.Same(motor, requested.Last());
                Assert.Equal(motor.Guid, strip.SelectedPage);

                design.Dispose();
                run.Dispose();
            }
        }

        /// <summary>
        /// The history tool strip offers the pages visited before and after the shown one; going
        /// back asks for the previous page, the all-history panel lists every visit and a click on
        /// one asks for its page, and deleting a page drops its visits.
        /// </summary>
        [Fact]
        public void PageHistoryStripNavigatesThroughTheVisitedPages()
        {
            var pages = _tool.CurrentOnlineView.Pages;
            Page first = pages.InsertNewPageAt(0);
            Page second = pages.InsertNewPageAt(1);
            Page third = pages.InsertNewPageAt(2);
            first.Name = new LocalizedString("Overview");
            second.Name = new LocalizedString("Motor");
            third.Name = new LocalizedString("Valve");

            using (var host = new Form())
            using (var history = new History())
            {
                var owner = new Panel();
                var strip = new PageHistoryToolStrip();
                host.Controls.Add(owner);
                host.Controls.Add(strip);
                host.Show();

                var controller = new PageHistoryUIController(owner, strip) { PageHistory = history, Pages = pages };
                var requested = new List<Page>();
                controller.ViewPageRequested += requested.Add;

                history.Add(new PageHistoryItem(first));
                history.Add(new PageHistoryItem(second));
                history.Add(new PageHistoryItem(third));
                Assert.Equal("Back to Motor", strip.BackwardText);
                Assert.Equal("Forward", strip.ForwardText);

                var back = (ToolStripSplitButton)strip.Items["_backwardButton"];
                Assert.True(back.Enabled);
                Assert.Equal(new[] { "Motor", "Overview" }, back.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                back.PerformButtonClick();
                Assert.Same(second, requested.Last());
                Assert.Equal("Forward to Valve", strip.ForwardText);

                strip.Items["_historyButton"].PerformClick();
                var panel = owner.Controls.OfType<PageHistorySelectionPanel>().Single();
                var list = Find<ListView>(panel, "_listView");
                Assert.Equal(3, list.Items.Count);
                list.Items.Cast<ListViewItem>().Single(i => i.Text == "Overview").Selected = true;
                Click(list);
                Assert.Same(first, requested.Last());

                var enumerator = pages.GetEnumerator();
                enumerator.Current = third;
                pages.DeletePageAt(enumerator);
                Assert.DoesNotContain(history.EntireHistory.Cast<PageHistoryItem>(), item => item.Page == third);

                controller.Dispose();
            }
        }

        /// <summary>
        /// Dotted parameter names become folders, each leaf gets the image of its data type and
        /// carries its descriptor; a node is found again by its descriptor and can be removed.
        /// </summary>
        [Fact]
        public void ParameterTreeGroupsDottedNamesIntoFolders()
        {
            var speed = TestSid.Basic("Motor.Speed", 0x10, TestSid.Int32);
            var mode = TestSid.Basic("Motor.Mode", 0x14, new EnumeratedIntegerDescriptor(32, TestSid.Inputs, true));
            var open = TestSid.Basic("Valve.Open", 0x18, new BooleanDescriptor(32));

            using (var host = new Form())
            {
                var tree = new DelimitedNameTreeView();
                host.Controls.Add(tree);
                host.Show();
                foreach (var descriptor in new[] { speed, mode, open })
                {
                    tree.AddNode(descriptor);
                }
                tree.AddNode((IParameterDescriptor)_sid.LookupTableDescriptors[new ParameterName("Map")]);

                Assert.Equal(new[] { "Motor", "Valve", "Map" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode motor = tree.Nodes[0];
                Assert.Equal(new[] { "Speed", "Mode" }, motor.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(3, motor.Nodes[0].ImageIndex);      // number
                Assert.Equal(10, motor.Nodes[1].ImageIndex);     // enumeration
                Assert.Equal(4, tree.Nodes[1].Nodes[0].ImageIndex); // boolean
                Assert.Equal(1, tree.Nodes[2].ImageIndex);        // lookup table with one index

                tree.SelectNode((object)mode);
                Assert.Same(mode, tree.SelectedNode.Tag);

                tree.RemoveNode(speed);
                Assert.Equal(new[] { "Mode" }, motor.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }
    
        /// <summary>
        /// The bar editor lists the chart's bars by label and edits the collection in place: a bar
        /// moves up and another is removed.
        /// </summary>
        [Fact]
        public void BarEditorReordersAndRemovesBars()
        {
            var bars = new BarCollection();
            foreach (string label in new[] { "Speed", "Limit", "Level" })
            {
                bars.Add(new Bar { Label = new LocalizedString(label) });
            }

            WhenShown<BarCollectionEditorForm>(form =>
            {
                var list = Find<BarListBox>(form, "_barListBox");
                Assert.Equal(3, list.Items.Count);
                list.SelectedIndex = 1;
                Assert.Same(bars[1], Find<PropertyGrid>(form, "_barProperty").SelectedObject);
                Find<Button>(form, "_moveUpButton").PerformClick();
                list.SelectedIndex = 2;
                Find<Button>(form, "_removeButton").PerformClick();
            });
            using (var editor = new BarCollectionEditorForm())
            {
                editor.EditBars(null, null, bars);
            }

            Assert.Equal(new[] { "Limit", "Speed" }, bars.Cast<Bar>().Select(b => b.Label.ToString()));
        }

        /// <summary>
        /// The threshold editor adds numbered thresholds to the chart's collection and removes the
        /// selected one; opened on reference lines it edits those instead.
        /// </summary>
        [Fact]
        public void ThresholdEditorAddsAndRemovesThresholdsAndReferenceLines()
        {
            var thresholds = new ThresholdCollection();
            using (var form = new ThresholdCollectionEditorForm(thresholds, Threshold.ThresholdDisplayType.ThresholdLine))
            {
                form.Show();
                Assert.Equal("Thresholds", form.Text);
                Find<Button>(form, "_addButton").PerformClick();
                Find<Button>(form, "_addButton").PerformClick();
                Assert.Equal(new[] { "Data Point 1", "Data Point 2" }, thresholds.Cast<Threshold>().Select(t => t.Label.ToString()));

                Find<ThresholdListBox>(form, "_thresholdListBox").SelectedIndex = 0;
                Assert.Same(thresholds[0], Find<PropertyGrid>(form, "_thresholdProperties").SelectedObject);
                Find<Button>(form, "_removeButton").PerformClick();
                Assert.Equal(new[] { "Data Point 2" }, thresholds.Cast<Threshold>().Select(t => t.Label.ToString()));
            }

            var lines = new ReferenceLineCollection();
            using (var form = new ThresholdCollectionEditorForm(lines))
            {
                form.Show();
                Assert.Equal("Reference Lines", form.Text);
                Find<Button>(form, "_addButton").PerformClick();
                Assert.Single(lines);
                Find<ReferenceLineListBox>(form, "_referenceLineListBox").SelectedIndex = 0;
                Find<Button>(form, "_removeButton").PerformClick();
                Assert.Empty(lines);
            }
        }
    }
}
