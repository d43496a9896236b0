/*
 * Builds the property descriptors for a three-dimensional lookup-table chart control. The control
 * has horizontal and vertical indices plus an output, a vertical output scale, view orientation
 * and surface drawing switches. The constructor registers a display-name mapping for each
 * property, then builds the descriptor list in GetPropertyDescriptors and hands it to
 * InitializePropertyDescriptors in the base class. The mappings come first because each
 * descriptor's display name is fetched by GetDisplayablePropertyName with the same property name.
 * In any mode the list holds twenty Appearance, Drawing Options, Orientation and Data entries, and
 * Design mode, the constructor default, adds eleven Behavior, help and Control entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool.NumericView
{
    /// <summary>
    /// Provides a way for properties to be browsable in the property window.
    /// </summary>
    internal class LookupTable3DChartTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Create a custom type descriptor based on the toolkit.
        /// </summary>
        public LookupTable3DChartTypeDescriptor(LookupTable3DChartDescriptor descriptor, Mode mode = Mode.Design)
        {
            //Add name mappings
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.HorizontalIndexLabel), nameof(LookupTable3DChartDescriptor.HorizontalIndexLabel));
            // Each index-related property comes in a Horizontal and a Vertical form, and up to the
            // color mapping every property is mapped to its own name.
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.VerticalIndexLabel), nameof(LookupTable3DChartDescriptor.VerticalIndexLabel));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.OutputLabel), nameof(LookupTable3DChartDescriptor.OutputLabel));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.HorizontalIndexUnits), nameof(LookupTable3DChartDescriptor.HorizontalIndexUnits));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.VerticalIndexUnits), nameof(LookupTable3DChartDescriptor.VerticalIndexUnits));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.OutputUnits), nameof(LookupTable3DChartDescriptor.OutputUnits));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.HorizontalIndexNumberFormat), nameof(LookupTable3DChartDescriptor.HorizontalIndexNumberFormat));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.VerticalIndexNumberFormat), nameof(LookupTable3DChartDescriptor.VerticalIndexNumberFormat));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.OutputNumberFormat), nameof(LookupTable3DChartDescriptor.OutputNumberFormat));
            // OperatingPointColor is the first mapping whose second argument is spaced text rather
            // than the property name. The mappings from OutputScale onward do the same, and the
            // Show flags drop their prefix, so ShowSkirt is registered against "Skirt".
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.OperatingPointColor), "Operating Point Color");
            // The three Continuously flags and three priorities are mapped even though their
            // descriptors are added only in Design mode, so the mapping table is the same whatever
            // mode is passed.
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexContinuously), nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexContinuously));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexContinuously), nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexContinuously));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.UpdateOutputContinuously), nameof(LookupTable3DChartDescriptor.UpdateOutputContinuously));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexPriority), nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexPriority));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexPriority), nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexPriority));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.UpdateOutputPriority), nameof(LookupTable3DChartDescriptor.UpdateOutputPriority));
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.OutputScale), "Output Scale");
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.Pitch), "Pitch");
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.Yaw), "Yaw");
            // ZoomLevel is the only orientation name that gains a space; Pitch and Yaw are mapped
            // to their own names.
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.ZoomLevel), "Zoom Level");
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.ShowSkirt), "Skirt");
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.ShowSolidMesh), "Solid Mesh");
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.ShowWireframe), "Wireframe");
            AddPropertyNameMapping(nameof(LookupTable3DChartDescriptor.ShowContours), "Contours");

            //Initialize properties
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
        }

        /// <summary>
        /// Gets the list of custom property descriptors.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(LookupTable3DChartDescriptor descriptor, Mode mode)
        {
            // Entries are collected in add order and copied to an array at the end. All of them
            // describe properties of LookupTable3DChartDescriptor by type and name.
            var pdc = new List<PropertyDescriptor>();

            //Appearance
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.HorizontalIndexLabel), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.HorizontalIndexLabel)), null, true));
            // The three labels pass a null description and a trailing true, which the units
            // entries further down leave out.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.VerticalIndexLabel), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.VerticalIndexLabel)), null, true));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.OutputLabel), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.OutputLabel)), null, true));
            // The color here is the operating-point color, and it sits between the labels and the
            // units rather than after the number formats. It uses the color helper, so no property
            // type is passed.
            pdc.Add(CreateColoredPropertyDescriptor(typeof(LookupTable3DChartDescriptor), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.OperatingPointColor), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.OperatingPointColor)), "Color of the Pen used to draw the operating point."));
            // Units are LocalizedString values created without a description.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.HorizontalIndexUnits), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.HorizontalIndexUnits))));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.VerticalIndexUnits), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.VerticalIndexUnits))));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.OutputUnits), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.OutputUnits))));
            // All three number formats share one literal description text.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.HorizontalIndexNumberFormat), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.HorizontalIndexNumberFormat)), "Number format for the selected value"));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.VerticalIndexNumberFormat), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.VerticalIndexNumberFormat)), "Number format for the selected value"));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.OutputNumberFormat), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.OutputNumberFormat)), "Number format for the selected value"));
            // OutputScale is the only entry that passes a converter type, PlotScaleTypeConverter,
            // after a null argument. Its description calls the PlotScale value the vertical scale.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(PlotScale), AppearanceCategoryName, nameof(LookupTable3DChartDescriptor.OutputScale), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.OutputScale)), "The settings for the vertical scale.", null, typeof(PlotScaleTypeConverter)));

            // "Drawing Options" and "Orientation" are literal category names rather than
            // base-class constants. Their entries are interleaved in the list: ShowSkirt, then
            // Pitch, Yaw and ZoomLevel, then the other three drawing switches.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(bool), "Drawing Options", nameof(LookupTable3DChartDescriptor.ShowSkirt), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.ShowSkirt)), "Shows or hides the side skirt of the 3d surface."));
            // Pitch, Yaw and ZoomLevel are plain double properties, and no range or converter
            // argument is passed for them here.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(double), "Orientation", nameof(LookupTable3DChartDescriptor.Pitch), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.Pitch)), "The Up/Down rotation of the chart."));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(double), "Orientation", nameof(LookupTable3DChartDescriptor.Yaw), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.Yaw)), "The Left/Right rotation of the chart."));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(double), "Orientation", nameof(LookupTable3DChartDescriptor.ZoomLevel), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.ZoomLevel)), "The overall size of the surface plot in the chart."));
            // The remaining drawing switches are booleans with no trailing argument, unlike the
            // Behavior flags, which pass true.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(bool), "Drawing Options", nameof(LookupTable3DChartDescriptor.ShowSolidMesh), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.ShowSolidMesh)), "Shows the 3D chart with a solid mesh."));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(bool), "Drawing Options", nameof(LookupTable3DChartDescriptor.ShowWireframe), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.ShowWireframe)), "Shows the wireframe on the 3D chart surface."));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(bool), "Drawing Options", nameof(LookupTable3DChartDescriptor.ShowContours), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.ShowContours)), "Shows contour lines on the 3D chart surface."));

            //Data
            pdc.Add(CreateDevicePropertyDescriptor(typeof(LookupTable3DChartDescriptor)));
            // Device and parameter-name entries use dedicated helpers and are present in every
            // mode.
            pdc.Add(CreateParameterNamePropertyDescriptor(typeof(LookupTable3DChartDescriptor)));

            //Behavior
            if (mode == Mode.Design)
            {
                // Everything in this block is added only in Design mode. In any other mode the
                // collection ends with the Data entries at twenty items, against thirty-one in
                // Design mode.
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexContinuously), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexContinuously), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable3DChartDescriptor.UpdateOutputContinuously), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.UpdateOutputContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                // The horizontal index, vertical index and output each have their own priority,
                // and each passes Priority.Default as the trailing argument. This class has no
                // input-parameter priorities, unlike the 3D table descriptor.
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexPriority), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.UpdateHorizontalIndexPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexPriority), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.UpdateVerticalIndexPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DChartDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DChartDescriptor.UpdateOutputPriority), GetDisplayablePropertyName(nameof(LookupTable3DChartDescriptor.UpdateOutputPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                // Help entries are not name-mapped and each supplies its own display text. The
                // vertical index help is added before the horizontal one, the reverse of the label
                // order above.
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable3DChartDescriptor), nameof(LookupTable3DChartDescriptor.VerticalIndexHelpInformation), "Vertical Index Array", "Help that is available from the context menu of the vertical index array."));
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable3DChartDescriptor), nameof(LookupTable3DChartDescriptor.HorizontalIndexHelpInformation), "Horizontal Index Array", "Help that is available from the context menu of the horizontal index array."));
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable3DChartDescriptor), nameof(LookupTable3DChartDescriptor.OutputHelpInformation), "Output Array", "Help that is available from the context menu of the output array."));

                //Control
                pdc.Add(CreateSizePropertyDescriptor(typeof(LookupTable3DChartDescriptor)));
                // Size and location, also Design-only, close the list.
                pdc.Add(CreateLocationPropertyDescriptor(typeof(LookupTable3DChartDescriptor)));
            }

            // The list becomes a fixed PropertyDescriptorCollection, which the constructor passes
            // to InitializePropertyDescriptors.
            return new PropertyDescriptorCollection(pdc.ToArray());
        }
    }
}
