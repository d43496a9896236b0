using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
    public class FormsTests
    {
        [Fact]
        public void PanelsEditorsAndDialogsOpenOnAProject()
        {
            string dir = Path.Combine(Path.GetTempPath(), "SidBuilderForms." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string objectFile = Path.Combine(dir, "plant.elf");
                var gcc = Process.Start(new ProcessStartInfo("gcc", $"-g -c \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "plant.c")}\" -o \"{objectFile}\"") { UseShellExecute = false });
                gcc.WaitForExit();
                var project = SidProjectDocument.Create(null, objectFile, new List<string>());
                var spec = project.SidSpecDocument;
                var items = project.AllItemsSidDocument;
                foreach (string name in new[] { "Speed", "Mode" })
                {
                    var item = new SpecItemDescriptor((ParameterDescriptor)items.ParameterDescriptors[new ParameterName(name)], spec);
                    spec.ParameterDescriptors.Add(item.Name, item);
                }
                SpecItemDescriptor speed = spec.ParameterDescriptors[new ParameterName("Speed")];
                var mode = (Specification.Descriptors.EnumeratedIntegerDescriptor)spec.ParameterDescriptors[new ParameterName("Mode")].DataTypeDescriptor;
                var eventStatus = new Specification.Descriptors.EventStatusDescriptor("Events");

                using (var form = new SidBuilderForm())
                {
                    Assert.NotNull(form.Icon);
                }

                var panels = new List<Control>();
                var explorer = new ParameterExplorerForm();
                explorer.Initialize(items, spec);
                var itemsPanel = new ItemsPanel();
                itemsPanel.Initialize(items, spec);
                var computed = new ComputedItemsPanel();
                computed.Initialize(spec);
                var functions = new FunctionsPanel();
                functions.Initialize(spec, items);
                var security = new SecurityProtocolPanel();
                security.Initialize(spec, items);
                var groups = new GroupsPanel();
                groups.Initialize(spec, items);
                var lookupTables = new LookupTablePanel();
                lookupTables.Initialize(spec, items);
                var application = new ApplicationPropertiesPanel();
                application.Initialize(items, spec);
                var events = new EventStatusPanel();
                events.Initialize(spec, items);
                panels.AddRange(new Control[] { itemsPanel, computed, functions, security, groups, lookupTables, application, events });

                var wizardUI = new WizardUI("Open SID Project", Properties.Resources.SidBuilder_48x48);
                var forms = new List<Form>
                {
                    explorer,
                    wizardUI,
                    new DataTypeDescriptorEditorForm(mode, spec),
                    new DataTypeDescriptorEditorForm(speed.DataTypeDescriptor, spec),
                    new EnumerationEditorForm(mode.Enumeration, spec),
                    new FunctionEditorForm(speed, items, spec),
                    new FunctionParametersEditorForm(new Hashtable(), items, spec),
                    new ArrayForm(spec, items),
                    new ArrayCreationForm(null, new List<MultiParamArrayElementDescriptor>(), items, spec),
                    new ParameterSelectionForm(new BooleanParameterDescriptorFilter(), items),
                    new EventDescriptorListEditor(new List<EventDescriptor>(), null),
                    new EventAttributeDescriptorListEditor(eventStatus.Attributes, null),
                    new EventStatusConstantDefinition(new Dictionary<EventConstantAttributeDescriptor, string>(), null),
                    new DataTypeDescriptorDefinition(speed.DataTypeDescriptor),
                    new FunctionDialog(null, items, spec, "Pre Load Function", "PreLoadFunction"),
                    new SpecificationErrorsDialog(),
                    new SidSpecCoffMergeErrorDialog(new ArrayList { "Item: Speed was not found in the object file and was removed." })
                };
                using (var lookupTableCreator = new LookupTableCreator(wizardUI, items, spec))
                {
                    foreach (Form form in forms)
                    {
                        form.Show();
                        Application.DoEvents();
                        form.Close();
                    }
                }
                var host = new Form();
                foreach (Control panel in panels)
                    host.Controls.Add(panel);
                host.Show();
                Application.DoEvents();
                host.Close();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Choosing the non-volatile group protocol on the Application Properties panel makes the
        /// Functions panel create SaveValues and PrepareValues, which validation then requires and
        /// a saved project and its SID keep.
        /// </summary>
        [Fact]
        public void ChoosingNonVolatileGroupCreatesItsFunctionsWhichValidate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "SidBuilderForms." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string objectFile = Path.Combine(dir, "plant.elf");
                Process.Start(new ProcessStartInfo("gcc", $"-g -c \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "plant.c")}\" -o \"{objectFile}\"") { UseShellExecute = false }).WaitForExit();
                var project = SidProjectDocument.Create(null, objectFile, new List<string>());
                var spec = project.SidSpecDocument;
                spec.ApplicationDescription = "Plant controller";
                var functions = new FunctionsPanel();
                functions.Initialize(spec, project.AllItemsSidDocument);
                var application = new ApplicationPropertiesPanel();
                application.Initialize(project.AllItemsSidDocument, spec);
                using (var host = new Form())
                {
                    host.Controls.Add(functions);
                    host.Controls.Add(application);
                    host.Show();
                    ((RadioButton)application.Controls.Find("_nonVolatileGroupRadioButton", true).Single()).PerformClick();
                }

                Assert.True(spec.FunctionDescriptors.Contains(new ParameterName("SaveValues")));
                Assert.True(spec.FunctionDescriptors.Contains(new ParameterName("PrepareValues")));
                Assert.True(project.IsValid(new SpecificationErrorsDialog().UserMessages));
                project.SaveAs(Path.Combine(dir, "Plant.wsid_prj"));
                using (var sid = new Obtanix.Sid.SidDocument(project.WriteToSidFile()))
                {
                    Assert.Equal(Obtanix.Sid.NonVolatileProtocolType.NonVolatileGroup, sid.NonVolatileProtocol);
                    Assert.NotNull(sid.NonVolatileGroupSaveFunction);
                }
                var reopened = SidProjectDocument.Create(Path.Combine(dir, "Plant.wsid_prj"), objectFile, new List<string>());
                Assert.Equal(Obtanix.Sid.NonVolatileProtocolType.NonVolatileGroup, reopened.SidSpecDocument.NonVolatileProtocol);

                spec.FunctionDescriptors.Remove(new ParameterName("SaveValues"));
                Assert.False(project.IsValid(new SpecificationErrorsDialog().UserMessages));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
