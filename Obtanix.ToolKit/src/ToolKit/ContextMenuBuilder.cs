/*
 * Fills a WinForms context menu with one entry for each kind of control that can be placed for a
 * selected parameter. Build clears the menu, then picks entries by the descriptor's runtime type;
 * plain parameters are further split by their read-only flag and their data type descriptor. Every
 * entry shares the click handler given to the constructor, and its Tag holds a toolbox item made
 * by ToolKitToolboxItemFactory, so the handler can tell entries apart by their Tag. The document
 * and service provider stored at construction are passed on to the factory for each item, while
 * the view is used only for structure entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool;
namespace Obtanix.ToolKit
{
    /// <summary>
    /// Holds the click handler, document and service provider for its whole lifetime, so Build can
    /// be called again and again on the same or different menus, each time with a new descriptor.
    /// </summary>
    public class ContextMenuBuilder
    {
        /// <summary>
        /// Attached to every item this class creates; WinForms raises Click with the item as
        /// sender, which lets the handler read that item's Tag.
        /// </summary>
        private readonly EventHandler _clickHandler;
        /// <summary>
        /// Read at item creation, not at construction, so each Build sees the document's
        /// DeviceApplications as they are then; trend charts receive the whole document instead.
        /// </summary>
        private readonly ToolDocument _toolDocument;
        /// <summary>
        /// Handed to every factory call, whatever the descriptor type.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Stores the arguments unchecked; a null document only fails, with a
        /// NullReferenceException, once an entry that reads DeviceApplications is built.
        /// </summary>
        public ContextMenuBuilder(EventHandler clickHandler, ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            _clickHandler = clickHandler;
            _toolDocument = toolDocument;
            _serviceProvider = serviceProvider;
        }
        /// <summary>
        /// The type tests are separate ifs, not an else-if chain, so a descriptor that is an
        /// instance of more than one tested type gets the entries of each matching branch, in the
        /// order written. A null descriptor, or one matching no test, leaves the menu empty,
        /// because `is` is false for null and Clear has already run.
        /// </summary>
        public void Build(ContextMenuStrip menu, IParameterDescriptor descriptor, ToolParameterName toolParameterName, IView view)
        {
            // Clearing first stops entries from an earlier Build piling up when the same strip is
            // reused for another parameter.
            menu.Items.Clear();
            // This branch hands off to CreateReadOnly or CreateReadWrite, which add several
            // entries; each later branch adds exactly one.
            if (descriptor is ParameterDescriptor)
            {
                ParameterDescriptor parameterDescriptor = descriptor as ParameterDescriptor;
                if (parameterDescriptor.IsReadOnly)
                {
                    CreateReadOnly(menu, parameterDescriptor, toolParameterName);
                }
                else
                {
                    CreateReadWrite(menu, parameterDescriptor, toolParameterName);
                }
            }
            if (descriptor is LookupTableDescriptor)
            {
                // An IndexCount of 1 gives the 2D table entry; any other value, such as 0 or 2,
                // gives the 3D one. Both call the same factory method, so only label and icon
                // differ.
                if (((LookupTableDescriptor)descriptor).IndexCount == 1)
                {
                    menu.Items.Add(Create2dLookupTableMenuItem(toolParameterName, descriptor as LookupTableDescriptor));
                }
                else
                {
                    menu.Items.Add(Create3dLookupTableMenuItem(toolParameterName, descriptor as LookupTableDescriptor));
                }
            }
            if (descriptor is EventStatusDescriptor)
            {
                menu.Items.Add(CreateEventStatusMenuItem(toolParameterName, descriptor as EventStatusDescriptor));
            }
            if (descriptor is LogicManagerDescriptor)
            {
                menu.Items.Add(CreateLogicManagerMenuItem(toolParameterName, descriptor as LogicManagerDescriptor));
            }
            if (descriptor is StructureParameterDescriptor)
            {
                // Only the structure entry receives the view passed to Build.
                menu.Items.Add(CreateStructureMenuItem(toolParameterName, descriptor as StructureParameterDescriptor, view));
            }
            if (descriptor is FunctionDescriptor)
            {
                menu.Items.Add(CreateFunctionButtonMenuItem(toolParameterName, descriptor as FunctionDescriptor));
            }
            if (descriptor is MomentaryFunctionDescriptor)
            {
                menu.Items.Add(CreateMomentaryButtonMenuItem(toolParameterName, descriptor as MomentaryFunctionDescriptor));
            }
        }
        /// <summary>
        /// Tests DataTypeDescriptor in an else-if chain, so the first match wins and exactly one
        /// branch adds entries. Only display controls and charts are offered. An enumerated integer
        /// whose enumeration is analog fails the first test and, unless a later test matches, falls
        /// to the final branch, getting text, numeric view, round gauge, trend chart and bar chart.
        /// </summary>
        private void CreateReadOnly(ContextMenuStrip menu, ParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName)
        {
            // The && short-circuits, so the cast to EnumeratedIntegerDescriptor runs only after
            // the type test has passed; the cast is repeated because the test binds no variable.
            if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor && !((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration.IsAnalog)
            {
                // Non-analog enumerations use the enumeration-specific read-only text item rather
                // than the generic one used for booleans and numbers.
                menu.Items.Add(CreateReadOnlyEnumerationMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyEnumViewMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateImageMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateSwitchablePanelMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateTrendChartMenuItem(toolParameterName, parameterDescriptor));
            }
            else if (parameterDescriptor.DataTypeDescriptor is WgTimeDescriptor)
            {
                // Only the Absolute type gets a date-time display; any other WgTimeType value gets
                // the time span display.
                if (((WgTimeDescriptor)parameterDescriptor.DataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.Absolute)
                {
                    menu.Items.Add(CreateReadOnlyDateTimeMenuItem(toolParameterName, parameterDescriptor));
                }
                else
                {
                    menu.Items.Add(CreateReadOnlyTimeSpanMenuItem(toolParameterName, parameterDescriptor));
                }
            }
            else if (parameterDescriptor.DataTypeDescriptor is StringDescriptor)
            {
                menu.Items.Add(CreateReadOnlyStringMenuItem(toolParameterName, parameterDescriptor));
            }
            else if (parameterDescriptor.DataTypeDescriptor is ArrayDescriptor)
            {
                // Arrays get this single entry whether or not the parameter is read-only.
                menu.Items.Add(CreateArray1DMenuItem(toolParameterName, parameterDescriptor));
            }
            else if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                // Booleans use the generic read-only text field, but share the enum view entry
                // with enumerations.
                menu.Items.Add(CreateReadOnlyTextFieldMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyEnumViewMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateLEDMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateImageMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateSwitchablePanelMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateTrendChartMenuItem(toolParameterName, parameterDescriptor));
            }
            else
            {
                // Catches every data type not matched above, including analog enumerations.
                menu.Items.Add(CreateReadOnlyTextFieldMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyNumericViewMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateRoundGaugeMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateTrendChartMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateBarChartMenuItem(toolParameterName, parameterDescriptor));
            }
        }
        /// <summary>
        /// Uses the same type tests, in the same order, as CreateReadOnly, but most branches add
        /// editing controls next to the read-only ones, so a writable parameter can still be placed
        /// purely as a display. Non-absolute times and arrays get exactly the same entries as in
        /// the read-only case.
        /// </summary>
        private void CreateReadWrite(ContextMenuStrip menu, ParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName)
        {
            // Same short-circuit test as in CreateReadOnly; an analog enumeration drops through to
            // the numeric list at the end.
            if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor && !((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration.IsAnalog)
            {
                menu.Items.Add(CreateReadOnlyEnumerationMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyEnumViewMenuItem(toolParameterName, parameterDescriptor));
                // The two editable drop-down variants follow the two read-only text variants; menu
                // order is the order of these Add calls.
                menu.Items.Add(CreateDropDownListMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateEnumViewMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateImageMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateSwitchablePanelMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateTrendChartMenuItem(toolParameterName, parameterDescriptor));
            }
            else if (parameterDescriptor.DataTypeDescriptor is WgTimeDescriptor)
            {
                if (((WgTimeDescriptor)parameterDescriptor.DataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.Absolute)
                {
                    // An absolute time offers the editable date-time first, then the read-only
                    // one.
                    menu.Items.Add(CreateDateTimeMenuItem(toolParameterName, parameterDescriptor));
                    menu.Items.Add(CreateReadOnlyDateTimeMenuItem(toolParameterName, parameterDescriptor));
                }
                else
                {
                    // No editable entry exists for non-absolute times, so this matches the
                    // read-only case.
                    menu.Items.Add(CreateReadOnlyTimeSpanMenuItem(toolParameterName, parameterDescriptor));
                }
            }
            else if (parameterDescriptor.DataTypeDescriptor is StringDescriptor)
            {
                // Editable string first, then the read-only string.
                menu.Items.Add(CreateStringMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyStringMenuItem(toolParameterName, parameterDescriptor));
            }
            else if (parameterDescriptor.DataTypeDescriptor is ArrayDescriptor)
            {
                menu.Items.Add(CreateArray1DMenuItem(toolParameterName, parameterDescriptor));
            }
            else if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                menu.Items.Add(CreateReadOnlyTextFieldMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyEnumViewMenuItem(toolParameterName, parameterDescriptor));
                // Check box and toggle button are the only editing controls for booleans; the rest
                // are the same display entries as the read-only boolean list.
                menu.Items.Add(CreateCheckBoxMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateToggleButtonMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateLEDMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateImageMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateSwitchablePanelMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateTrendChartMenuItem(toolParameterName, parameterDescriptor));
            }
            else
            {
                // The default list puts the two editable text variants before the two read-only
                // ones, then the spin edit, gauge and charts.
                menu.Items.Add(CreateTextFieldMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateNumericViewMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyTextFieldMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateReadOnlyNumericViewMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateSpinEditMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateRoundGaugeMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateTrendChartMenuItem(toolParameterName, parameterDescriptor));
                menu.Items.Add(CreateBarChartMenuItem(toolParameterName, parameterDescriptor));
            }
        }        
        /// <summary>
        /// Every Create*MenuItem method follows one pattern: a label, an icon from Resources, the
        /// shared click handler, and a Tag from the matching factory call. The factory runs while
        /// the menu is built, not on click, so each Build creates a toolbox item for every entry it
        /// adds.
        /// </summary>
        private ToolStripMenuItem CreateTextFieldMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // This factory, like the numeric, spin edit, gauge and bar chart ones, receives the
            // document's DeviceApplications in addition to the service provider.
            return new ToolStripMenuItem(@"Text", Resources.Text, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateTextFieldToolboxItem(toolParameterName, parameterDescriptor, _toolDocument.DeviceApplications, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateNumericViewMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Shares the Text icon with the plain Text entry; only the label suffix and the
            // factory method differ.
            return new ToolStripMenuItem(@"Text (No Grouping)", Resources.Text, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateNumericViewToolboxItem(toolParameterName, parameterDescriptor, _toolDocument.DeviceApplications, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateReadOnlyTextFieldMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Read-only text entries use the Label icon, which sets them apart from the editable
            // Text entries.
            return new ToolStripMenuItem(@"Text - Read Only", Resources.Label, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateReadOnlyTextFieldToolboxItem(toolParameterName, parameterDescriptor, _toolDocument.DeviceApplications, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateReadOnlyNumericViewMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Read-only counterpart of CreateNumericViewMenuItem, with the same "(No Grouping)"
            // suffix.
            return new ToolStripMenuItem(@"Text - Read Only (No Grouping)", Resources.Label, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateReadOnlyNumericViewToolboxItem(toolParameterName, parameterDescriptor, _toolDocument.DeviceApplications, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateSpinEditMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Offered only in the read-write default list, never for read-only parameters.
            return new ToolStripMenuItem(@"Text with Up/Down Buttons", Resources.SpinEdit, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateSpinEditToolboxItem(toolParameterName, parameterDescriptor, _toolDocument.DeviceApplications, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateStringMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // String factories take no device applications, unlike the numeric text factories.
            return new ToolStripMenuItem(@"String", Resources.ReadWriteString, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateStringToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateReadOnlyStringMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            return new ToolStripMenuItem(@"String - Read Only", Resources.ReadOnlyString, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateReadOnlyStringToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateDateTimeMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Built only for writable parameters whose WgTime type is Absolute.
            return new ToolStripMenuItem(@"DateTime", Resources.ReadWriteDateTime, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateDateTimeToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }

        private ToolStripMenuItem CreateReadOnlyDateTimeMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Used by both the read-only and the read-write paths for absolute times.
            return new ToolStripMenuItem(@"DateTime - Read Only", Resources.ReadOnlyDateTime, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateReadOnlyDateTimeToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }

        private ToolStripMenuItem CreateReadOnlyTimeSpanMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // The argument order differs here: the service provider comes before
            // DeviceApplications, unlike the other factory calls that take both.
            return new ToolStripMenuItem(@"TimeSpan - Read Only", Resources.TimeSpan, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateReadOnlyTimeSpanToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider, _toolDocument.DeviceApplications)
            };
        }
        private ToolStripMenuItem CreateRoundGaugeMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Appears in both numeric default lists, read-only and read-write.
            return new ToolStripMenuItem(@"Round Gauge", Resources.Gauge, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateRoundGaugeToolboxItem(toolParameterName, parameterDescriptor, _toolDocument.DeviceApplications, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateDropDownListMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Offered only for writable, non-analog enumerations.
            return new ToolStripMenuItem(@"Drop-Down List", Resources.Enumeration, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateDropDownListToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateEnumViewMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Same Enumeration icon as the Drop-Down List entry; only the label suffix and factory
            // differ.
            return new ToolStripMenuItem(@"Drop-Down List (No Grouping)", Resources.Enumeration, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateEnumViewToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateReadOnlyEnumerationMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Same label as CreateReadOnlyTextFieldMenuItem, so the two look identical in the
            // menu, but this one uses the enumeration factory and takes no device applications.
            return new ToolStripMenuItem(@"Text - Read Only", Resources.Label, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateReadOnlyEnumerationToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateReadOnlyEnumViewMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Shared by enumeration and boolean lists in both paths.
            return new ToolStripMenuItem(@"Text - Read Only (No Grouping)", Resources.Label, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateReadOnlyEnumViewToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateSwitchablePanelMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Appears only in the enumeration and boolean lists.
            return new ToolStripMenuItem(@"Switchable Panel", Resources.Panels, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateSwitchablePanelToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateImageMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Appears only in the enumeration and boolean lists, next to the switchable panel.
            return new ToolStripMenuItem(@"Image", Resources.Images, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateImageToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateCheckBoxMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Offered only for writable booleans.
            return new ToolStripMenuItem(@"Check Box", Resources.CheckBox, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateCheckBoxToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateToggleButtonMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Offered only for writable booleans; function and momentary buttons reuse its icon.
            return new ToolStripMenuItem(@"Toggle Button", Resources.ToggleButton, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateToggleButtonToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateLEDMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Offered for booleans in both paths.
            return new ToolStripMenuItem(@"LED", Resources.LED, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateLEDToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateTrendChartMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // The trend chart factory receives the whole document rather than only its
            // DeviceApplications; this entry is the one present in every ParameterDescriptor
            // branch except time, string and array.
            return new ToolStripMenuItem(@"Trend Chart", Resources.Trend, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateTrendChartToolboxItem(toolParameterName, parameterDescriptor, _toolDocument, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateBarChartMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Labelled Bar Chart but built by CreateBarGraphToolboxItem; offered only in the
            // numeric default lists.
            return new ToolStripMenuItem(@"Bar Chart", Resources.Bar, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateBarGraphToolboxItem(toolParameterName, parameterDescriptor, _toolDocument.DeviceApplications, _serviceProvider)
            };
        }
        private ToolStripMenuItem Create2dLookupTableMenuItem(ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
        {
            // Chosen when IndexCount is 1; shares its factory with the 3D entry.
            return new ToolStripMenuItem(@"2D Table", Resources.Table2D, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateLookupTableToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem Create3dLookupTableMenuItem(ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
        {
            // Chosen for any IndexCount other than 1.
            return new ToolStripMenuItem(@"3D Table", Resources.Table3D, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateLookupTableToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateEventStatusMenuItem(ToolParameterName toolParameterName, EventStatusDescriptor parameterDescriptor)
        {
            // Added once whenever the descriptor is an EventStatusDescriptor.
            return new ToolStripMenuItem(@"Event Status", Resources.Bell, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateEventStatusToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateLogicManagerMenuItem(ToolParameterName toolParameterName, LogicManagerDescriptor parameterDescriptor)
        {
            // Added once whenever the descriptor is a LogicManagerDescriptor.
            return new ToolStripMenuItem(@"Logic Manager", Resources.LogicMgr, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateLogicManagerToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateStructureMenuItem(ToolParameterName toolParameterName, StructureParameterDescriptor parameterDescriptor, IView view)
        {
            // The only factory call that receives the view given to Build.
            return new ToolStripMenuItem(@"Structure", Resources.Structure, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateStructureToolboxItem(toolParameterName, parameterDescriptor, view, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateFunctionButtonMenuItem(ToolParameterName toolParameterName, FunctionDescriptor parameterDescriptor)
        {
            // Reuses the ToggleButton icon; the label and factory set it apart.
            return new ToolStripMenuItem(@"Function Button", Resources.ToggleButton, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateFunctionButtonToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateMomentaryButtonMenuItem(ToolParameterName toolParameterName, MomentaryFunctionDescriptor parameterDescriptor)
        {
            // Also reuses the ToggleButton icon, as the function button does.
            return new ToolStripMenuItem(@"Momentary Button", Resources.ToggleButton, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.CreateMomentaryButtonToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }
        private ToolStripMenuItem CreateArray1DMenuItem(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            // Built by Create1DArrayToolboxItem for any ArrayDescriptor, whether read-only or
            // writable.
            return new ToolStripMenuItem(@"Array", Resources.Array1D, _clickHandler)
            {
                Tag = ToolKitToolboxItemFactory.Create1DArrayToolboxItem(toolParameterName, parameterDescriptor, _serviceProvider)
            };
        }

    }
}
