/*
 * Drives the SID builder's WinForms panels, editors and dialogs the way a user would, then checks
 * the project, the specification document and the written SID. Most tests compile Data/plant.c
 * with gcc into an object file and create a SidProjectDocument from it. The panel under test is
 * hosted in a shown Form so its controls exist and accept clicks. Protected handlers such as
 * OnDragDrop, OnClick and ProcessDialogKey are invoked through reflection. Modal editor dialogs go
 * through EditorService, whose callback answers them, and Dispose deletes the per-instance object
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Editors;
using Obtanix.SidBuilder.EventStatusDefinition;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.SidBuilder.Wizard;
using Xunit;

namespace Obtanix.SidBuilder.Tests
{
    /// <summary>
    /// Opens the main window's panels and every editor and dialog on a project, as the menus and
    /// property grids open them; each form reads its images and texts from its resources. Needs a
    /// display (CI runs the tests under xvfb-run).
    /// </summary>
    public class FormsTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format keeps the paths of separate test instances apart; CompileObject
        /// writes here and reopened projects read it.
        /// </summary>
        private readonly string _objectFile = Path.Combine(Path.GetTempPath(), "SidBuilderForms." + Guid.NewGuid().ToString("N") + ".elf");

        public void Dispose()
        {
            // File.Delete does not throw if a test never compiled the object file.
            File.Delete(_objectFile);
        }

        /// <summary>
        /// Choosing the non-volatile group protocol on the Application Properties panel makes the
        /// Functions panel create SaveValues and PrepareValues, which validation then requires and
        /// a saved project and its SID keep.
        /// </summary>
        [Fact]
        public void ChoosingNonVolatileGroupCreatesItsFunctionsWhichValidate()
        {
            // This test uses its own folder, removed with everything in it, including the saved
            // project, in the finally block.
            string dir = Path.Combine(Path.GetTempPath(), "SidBuilderForms." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string objectFile = Path.Combine(dir, "plant.elf");
                // gcc compiles without linking and with debug information; WaitForExit makes sure
                // the object file is written before the project reads it.
                Process.Start(new ProcessStartInfo("gcc", $"-g -c \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "plant.c")}\" -o \"{objectFile}\"") { UseShellExecute = false }).WaitForExit();
                var project = SidProjectDocument.Create(null, objectFile, new List<string>());
                var spec = project.SidSpecDocument;
                spec.ApplicationDescription = "Plant controller";
                // The Functions panel is initialized and hosted before the click, since it is the
                // panel that creates the functions when the protocol changes.
                var functions = new FunctionsPanel();
                functions.Initialize(spec, project.AllItemsSidDocument);
                var application = new ApplicationPropertiesPanel();
                application.Initialize(project.AllItemsSidDocument, spec);
                using (var host = new Form())
                {
                    host.Controls.Add(functions);
                    host.Controls.Add(application);
                    // The host must be shown: PerformClick does nothing on a control that cannot
                    // be selected, and a hidden one cannot.
                    host.Show();
                    ((RadioButton)application.Controls.Find("_nonVolatileGroupRadioButton", true).Single()).PerformClick();
                }

                Assert.True(spec.FunctionDescriptors.Contains(new ParameterName("SaveValues")));
                Assert.True(spec.FunctionDescriptors.Contains(new ParameterName("PrepareValues")));
                // The project validates with both functions present; its messages go into a fresh
                // dialog's UserMessages.
                Assert.True(project.IsValid(new SpecificationErrorsDialog().UserMessages));
                project.SaveAs(Path.Combine(dir, "Plant.wsid_prj"));
                using (var sid = new Obtanix.Sid.SidDocument(project.WriteToSidFile()))
                {
                    Assert.Equal(Obtanix.Sid.NonVolatileProtocolType.NonVolatileGroup, sid.NonVolatileProtocol);
                    Assert.NotNull(sid.NonVolatileGroupSaveFunction);
                }
                // Reopening the saved project with the same object file must keep the protocol
                // choice.
                var reopened = SidProjectDocument.Create(Path.Combine(dir, "Plant.wsid_prj"), objectFile, new List<string>());
                Assert.Equal(Obtanix.Sid.NonVolatileProtocolType.NonVolatileGroup, reopened.SidSpecDocument.NonVolatileProtocol);

                // Removing SaveValues alone breaks validation, so the protocol requires it.
                spec.FunctionDescriptors.Remove(new ParameterName("SaveValues"));
                Assert.False(project.IsValid(new SpecificationErrorsDialog().UserMessages));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The Parameters panel's grid shows DataType under its category, and its editor, asked as
        /// Mono's grid asks it (a provider holding only an editor service inside the grid), gets the
        /// spec document and turns an integer into an enumeration.
        /// </summary>
        [Fact]
        public void ParameterDataTypeBecomesAnEnumerationThroughTheGridsEditor()
        {
            var project = SidProjectDocument.Create(null, CompileObject(), new List<string>());
            var spec = project.SidSpecDocument;
            foreach (string name in new[] { "Speed", "Mode" })
            {
                // Speed and Mode are copied from the object file's parameters into the
                // specification, where the grid edits them.
                var item = new SpecItemDescriptor((ParameterDescriptor)project.AllItemsSidDocument.ParameterDescriptors[new ParameterName(name)], spec);
                spec.ParameterDescriptors.Add(item.Name, item);
            }
            // Mode's data type is an enumerated integer; its Enumeration object is what Speed must
            // end up sharing.
            var pumpMode = ((Specification.Descriptors.EnumeratedIntegerDescriptor)spec.ParameterDescriptors[new ParameterName("Mode")].DataTypeDescriptor).Enumeration;
            SpecItemDescriptor speed = spec.ParameterDescriptors[new ParameterName("Speed")];
            var panel = new ItemsPanel();
            panel.Initialize(project.AllItemsSidDocument, spec);
            using (var host = new Form())
            {
                host.Controls.Add(panel);
                host.Show();
                var grid = (PropertyGrid)panel.Controls.Find("_itemPropertyGrid", true).Single();
                grid.SelectedObject = speed;
                GridItem root = grid.SelectedGridItem;
                // Climbs from the selected item up to the grid's root.
                while (root.Parent != null)
                    root = root.Parent;
                // DataType is looked for two levels below the root, among the children of the
                // root's children; Single fails on none or more than one.
                GridItem dataType = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Single(i => i.Label == "DataType");
                Assert.Equal(GridItemType.Category, dataType.Parent.GridItemType);

                // The callback picks the enumeration option in the editor's form and answers OK
                // without showing the form.
                var editorService = new EditorService(form =>
                {
                    ((RadioButton)form.Controls.Find("_enumerationRadioButton", true).Single()).Checked = true;
                    return DialogResult.OK;
                });
                grid.Controls.Add(editorService);
                var provider = new ServiceContainer();
                provider.AddService(typeof(IWindowsFormsEditorService), editorService);
                var editor = (UITypeEditor)dataType.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
                // EditValue gets a null context and the current DataType; its result is written
                // back through the property descriptor as the grid would write it.
                dataType.PropertyDescriptor.SetValue(speed, editor.EditValue(null, provider, dataType.Value));
            }

            var enumerated = Assert.IsType<Specification.Descriptors.EnumeratedIntegerDescriptor>(speed.DataTypeDescriptor);
            // Assert.Same requires Speed to use Mode's Enumeration object itself, not a copy.
            Assert.Same(pumpMode, enumerated.Enumeration);
            Assert.Equal(32, enumerated.Size);
        }

        /// <summary>
        /// A parameter dropped on the Computed panel gets its Multiplier and Offset typed into the
        /// panel's grid; the saved project and its SID keep them. A non-numeric entry, and a
        /// Multiplier of 0, are refused with a message and the expression kept.
        /// </summary>
        [Fact]
        public void ComputedParameterExpressionIsTypedInTheGrid()
        {
            string dir = Path.Combine(Path.GetTempPath(), "SidBuilderForms." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var project = SidProjectDocument.Create(null, CompileObject(), new List<string>());
                var spec = project.SidSpecDocument;
                spec.ApplicationDescription = "Plant controller";
                var items = new ItemsPanel();
                items.Initialize(project.AllItemsSidDocument, spec);
                var panel = new ComputedItemsPanel();
                panel.Initialize(spec);
                // Items added on the Computed panel are reported to the Parameters panel through
                // this listener.
                panel.AddItemAddedListener(items.ItemAdded);
                var refusals = new List<string>();
                using (var host = new Form())
                using (var messageCloser = new Timer { Interval = 100 })
                {
                    host.Controls.Add(panel);
                    host.Show();
                    TreeView tree = panel.GetItemTreeView();
                    // The drop carries an ArrayList holding Gain's descriptor from the object
                    // file.
                    var dropped = new DataObject(new ArrayList { project.AllItemsSidDocument.ParameterDescriptors[new ParameterName("Gain")] });
                    // OnDragDrop is protected, so it is called through reflection to run the
                    // tree's drop handling without a real drag.
                    typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(tree, new object[] { new DragEventArgs(dropped, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                    // The drop must have made exactly one top-level node; selecting it fills the
                    // grid.
                    tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single();
                    var grid = (PropertyGrid)panel.Controls.Find("_itemPropertyGrid", true).Single();
                    // HasChanged is cleared so the next assert sees only changes made by typing.
                    spec.HasChanged = false;
                    TypeIntoGrid(grid, "Multiplier", "60");
                    TypeIntoGrid(grid, "Offset", "0.5");
                    Assert.True(spec.HasChanged);
                    spec.HasChanged = false;
                    // The refusals open modal message boxes that would block TypeIntoGrid; this
                    // WinForms timer ticks inside their message loop, records each modal form's
                    // title and closes it. ToList copies OpenForms first because closing a form
                    // changes that collection.
                    messageCloser.Tick += (sender, e) =>
                    {
                        foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        {
                            refusals.Add(message.Text);
                            message.Close();
                        }
                    };
                    messageCloser.Start();
                    // half is not a number and a Multiplier of 0 is refused, so each adds one
                    // refusal and neither sets HasChanged.
                    TypeIntoGrid(grid, "Offset", "half");
                    TypeIntoGrid(grid, "Multiplier", "0");
                }

                Assert.Equal(2, refusals.Count);
                Assert.False(spec.HasChanged);
                project.SaveAs(Path.Combine(dir, "Plant.wsid_prj"));
                // Reopened with the object file CompileObject wrote; the computed parameter made
                // from Gain is found as GainCalc.
                var reopened = SidProjectDocument.Create(Path.Combine(dir, "Plant.wsid_prj"), _objectFile, new List<string>());
                var expression = ((ComputedParameterDescriptor)reopened.SidSpecDocument.ComputedParamDescriptors[new ParameterName("GainCalc")]).ExpressionDescriptor;
                // Both the reopened project and the SID written from it must hold Multiplier 60
                // and Offset 0.5.
                Assert.Equal(new[] { 60, 0.5 }, new[] { expression.Multiplier, expression.Offset });
                using (var sid = new Obtanix.Sid.SidDocument(reopened.WriteToSidFile()))
                {
                    var written = ((ParameterDescriptor)sid.ParameterDescriptors[new ParameterName("GainCalc")]).ExpressionDescriptor;
                    Assert.Equal(new ParameterName("Gain"), written.ParameterName);
                    Assert.Equal(new[] { 60, 0.5 }, new[] { written.Multiplier, written.Offset });
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The Event Status panel's State editor, asked as Mono's grid asks it, lists the object
        /// file's parameters; the leaf clicked in the modal form is the State it returns.
        /// </summary>
        [Fact]
        public void EventStatusStateIsChosenInTheParameterForm()
        {
            var project = SidProjectDocument.Create(null, CompileObject(), new List<string>());
            var events = new Specification.Descriptors.EventStatusDescriptor((Obtanix.Sid.Descriptors.EventStatusDescriptor)project.AllItemsSidDocument.EventStatusDescriptors[new ParameterName("Events")]);
            project.SidSpecDocument.EventStatusDescriptors.Add(events.Name, events);
            var panel = new EventStatusPanel();
            panel.Initialize(project.SidSpecDocument, project.AllItemsSidDocument);
            using (var host = new Form())
            {
                host.Controls.Add(panel);
                host.Show();
                var grid = (PropertyGrid)panel.Controls.Find("_itemPropertyGrid", true).Single();
                // The click is raised from Shown, so it runs once the form is up and ShowDialog's
                // loop is running; ShowDialog returns only when the form closes, so this click
                // must end the dialog for the test to go on.
                var editorService = new EditorService(form =>
                {
                    form.Shown += (sender, e) =>
                    {
                        var tree = form.Controls.OfType<DelimitedNameTreeView>().Single();
                        // Speed must be exactly one node at the top level of the tree.
                        TreeNode speed = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Speed");
                        // OnNodeMouseClick is protected, so a single left click on the node is
                        // raised through reflection.
                        typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(speed, MouseButtons.Left, 1, 0, 0) });
                    };
                    return form.ShowDialog();
                });
                grid.Controls.Add(editorService);
                var provider = new ServiceContainer();
                provider.AddService(typeof(IWindowsFormsEditorService), editorService);
                System.ComponentModel.PropertyDescriptor state = System.ComponentModel.TypeDescriptor.GetProperties(events)["StateCommunicationParameterName"];
                // The editor starts from a null value; what it returns is set on the descriptor
                // through its property descriptor.
                state.SetValue(events, ((UITypeEditor)state.GetEditor(typeof(UITypeEditor))).EditValue(null, provider, null));
            }

            Assert.Equal(new ParameterName("Speed"), events.StateCommunicationParameterName);
        }

        /// <summary>An event constant typed out of range is not kept on a click in the list, as it is not on Return.</summary>
        [Fact]
        public void EventConstantOutOfRangeIsNotKeptOnClick()
        {
            // An 8-bit unsigned constant holds 0 to 255, so the 300 typed below is out of range.
            var level = new EventConstantAttributeDescriptor(new IntegerDescriptor(8, false), "Level");
            var constants = new Dictionary<EventConstantAttributeDescriptor, string> { [level] = "7" };
            using (var form = new EventStatusConstantDefinition(constants, null))
            {
                form.Show();
                var list = form.Controls.OfType<ListView>().Single();
                // The selected item is opened for editing by a double-click, which must put
                // exactly one TextBox inside the list.
                list.Items[0].Selected = true;
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                list.Controls.OfType<TextBox>().Single().Text = "300";
                // A click on the list ends the edit; since 300 does not fit, the constant keeps 7.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
            }

            Assert.Equal("7", constants[level]);
        }

        /// <summary>
        /// Closing the Lookup Table wizard ends its dialog and gives the main window its input back.
        /// </summary>
        [Fact]
        public void MainWindowTakesInputAgainAfterTheLookupTableWizard()
        {
            var project = SidProjectDocument.Create(null, CompileObject(), new List<string>());
            using (var owner = new Form())
            using (var wizardUI = new WizardUI("Create Lookup Table", Properties.Resources.Table2D_48x48))
            using (var creator = new LookupTableCreator(wizardUI, project.AllItemsSidDocument, project.SidSpecDocument))
            {
                owner.Show();
                // Cancel, then Close on the message it shows.
                wizardUI.Shown += (sender, e) => wizardUI.BeginInvoke(new Action(() =>
                {
                    ((Button)wizardUI.Controls.Find("_cancelButton", true).Single()).PerformClick();
                    wizardUI.NextButtonPerformClick();
                }));
                // ShowDialog disables the owner and runs the wizard's message loop, where the
                // queued clicks run; after it returns, owner.Enabled shows the owner got its input
                // back.
                wizardUI.ShowDialog(owner);

                Assert.True(creator.Cancelled);
                Assert.True(owner.Enabled);
            }
        }

        /// <summary>With warnings alone, the validation dialog's OK and Cancel can be clicked.</summary>
        [Fact]
        public void ErrorsDialogButtonsLieInsideIt()
        {
            using (var dialog = new SpecificationErrorsDialog())
            {
                dialog.UserMessages.AddWarning("Parameter Speed has ReadWrite access and no initial value.");
                dialog.Show();
                // Only buttons one level down, inside the dialog's direct child controls, are
                // checked.
                foreach (Button button in dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()))
                {
                    Assert.True(button.Visible);
                    // Each button's right edge must lie within the client area, between 0 and
                    // ClientSize.Width.
                    Assert.InRange(button.Right, 0, dialog.ClientSize.Width);
                }
            }
        }

        /// <summary>
        /// A parameter deleted on the Parameters panel takes its computed parameter out of the
        /// project, not only out of the Computed panel's tree.
        /// </summary>
        [Fact]
        public void DeletedParameterTakesItsComputedParameterAlong()
        {
            var project = SidProjectDocument.Create(null, CompileObject(), new List<string>());
            var spec = project.SidSpecDocument;
            // GainCalc's expression refers to Gain, so removing Gain must remove GainCalc from the
            // spec document.
            var gainCalc = new ComputedParameterDescriptor("GainCalc", Specification.AccessType.ReadWrite, 0, 0, null, null, null, null, null, 0, new Specification.Descriptors.ExpressionDescriptor("Gain"));
            spec.ComputedParamDescriptors.Add(gainCalc.Name, gainCalc);
            var panel = new ComputedItemsPanel();
            panel.Initialize(spec);

            panel.ItemRemoved(new ParameterName("Gain"));

            Assert.False(spec.ComputedParamDescriptors.Contains(gainCalc.Name));
        }

        /// <summary>A parameter deleted on the Parameters panel leaves the group that listed it.</summary>
        [Fact]
        public void DeletedParameterLeavesItsGroup()
        {
            var project = SidProjectDocument.Create(null, CompileObject(), new List<string>());
            var spec = project.SidSpecDocument;
            var speed = new SpecItemDescriptor((ParameterDescriptor)project.AllItemsSidDocument.ParameterDescriptors[new ParameterName("Speed")], spec);
            spec.ParameterDescriptors.Add(speed.Name, speed);
            // The Tuning group lists only Speed, so after the removal its list is empty.
            spec.GroupDescriptors.Add("Tuning", new GroupDescriptor("Tuning", GroupDescriptor.GroupType.Settings, new List<ParameterName> { speed.Name }));
            var panel = new GroupsPanel();
            panel.Initialize(spec, project.AllItemsSidDocument);

            panel.ItemRemoved(speed.Name);

            Assert.Empty(spec.GroupDescriptors["Tuning"].ParameterNames);
        }

        /// <summary>
        /// Compiles Data/plant.c from the test binaries' folder into _objectFile and waits for gcc;
        /// each call recompiles into the same path.
        /// </summary>
        private string CompileObject()
        {
            Process.Start(new ProcessStartInfo("gcc", $"-g -c \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "plant.c")}\" -o \"{_objectFile}\"") { UseShellExecute = false }).WaitForExit();
            return _objectFile;
        }

        /// <summary>Types text into a row of the grid and presses Enter, as a user does.</summary>
        private static void TypeIntoGrid(PropertyGrid grid, string label, string text)
        {
            // Starts from the grid's root item so a row anywhere in the grid can be found.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            // Declared before it is assigned so the lambda can call itself; it lists each row
            // followed by all rows under it, depth first, at any depth.
            Func<GridItem, IEnumerable<GridItem>> rows = null;
            rows = item => item.GridItems.Cast<GridItem>().SelectMany(child => new[] { child }.Concat(rows(child)));
            // Single fails if no row or several rows carry the label.
            grid.SelectedGridItem = rows(root).Single(item => item.Label == label);
            // The grid's view and its text box are found by type name among nested controls, since
            // those types are not public.
            Control view = grid.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Single(c => c.GetType().Name == "PropertyGridView");
            view.Controls.Cast<Control>().Single(c => c.GetType().Name == "PropertyGridTextBox").Controls.OfType<TextBox>().Single().Text = text;
            // ProcessDialogKey is protected; pressing Enter through it commits the typed text to
            // the property.
            typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { Keys.Enter });
        }

        /// <summary>
        /// An editor service inside a property grid, as Mono's grid hands one to type editors; it
        /// answers a dialog as the test tells it.
        /// </summary>
        private class EditorService : Control, IWindowsFormsEditorService
        {
            /// <summary>
            /// Decides what each ShowDialog returns; it may change the form's controls or show the
            /// form itself. Drop-down requests do nothing, so only editors that open a dialog can
            /// be driven.
            /// </summary>
            private readonly Func<Form, DialogResult> _showDialog;

            public EditorService(Func<Form, DialogResult> showDialog)
            {
                _showDialog = showDialog;
            }

            public DialogResult ShowDialog(Form dialog) => _showDialog(dialog);
            public void DropDownControl(Control control) { }
            public void CloseDropDown() { }
        }
    }
}
