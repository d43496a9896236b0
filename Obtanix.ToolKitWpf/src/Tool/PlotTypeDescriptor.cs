/*
 * Builds the list of properties a property grid shows for one trend chart plot, with their display
 * names, categories, descriptions and editors. The constructor first registers display names for
 * the plot's property names, then assembles the descriptors and hands them to the base class.
 * Which entries appear depends on the plot itself and on the mode. Old plots lose their
 * visibility, scale position and label orientation entries, and the enumeration entry appears only
 * in design mode with a localization add-in. A calculated plot gets an expression editor in place
 * of the parameter and device name entries.
 */
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Descriptor for a tool trend chart plot.
    /// </summary>
    internal class PlotTypeDescriptor
        : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlotTypeDescriptor"/> class.
        /// </summary>
        /// <param name="plot">The plot.</param>
        /// <param name="mode">The run or design time mode.</param>
        public PlotTypeDescriptor(Plot plot, Mode mode = Mode.Design)
        {
            // These mappings must be registered before GetPropertyDescriptors runs, because each
            // GetDisplayablePropertyName call there looks them up; PlotScale, for example, is
            // shown as Default Scale and BoldLineThickness as Bold.
            AddPropertyNameMapping("PlotScale", "Default Scale");
            AddPropertyNameMapping("Label", "Label");
            AddPropertyNameMapping("Color", "Color");
            AddPropertyNameMapping("ShowSamples", "Show Samples");
            AddPropertyNameMapping("Units", "Units");
            AddPropertyNameMapping("LinearInterpolate", "Linear Interpolation");
            AddPropertyNameMapping("Enumeration", "Enumeration");
            AddPropertyNameMapping("Show", "Show");
            AddPropertyNameMapping("ScalePosition", "Scale Position");
            AddPropertyNameMapping("LabelOrientation", "Label Orientation");
            AddPropertyNameMapping("BoldLineThickness", "Bold");
            AddPropertyNameMapping("Expression", "Expression");

            // Mode defaults to Design; run mode differs only in leaving out the Enumeration entry,
            // since mode is read nowhere else.
            InitializePropertyDescriptors(GetPropertyDescriptors(plot, mode));
        }

        /// <summary>
        /// Descriptors are added in a fixed order: appearance entries shared by every plot, then
        /// those for plots that are not old, then the enumeration, then the data entries, which
        /// depend on whether the plot is calculated.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(Plot plot, Mode mode)
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();

            // The number format entry comes from a base class helper and is added for every plot,
            // before any appearance entry.
            propertyDescriptors.Add(CreateNumberFormatPropertyDescriptor(typeof(Plot)));
            // The default scale is the only entry here given a type converter,
            // PlotScaleTypeConverter, which the grid uses for its value.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                             typeof(PlotScale),
                                                             AppearanceCategoryName,
                                                             "PlotScale",
                                                             GetDisplayablePropertyName("PlotScale"),
                                                             "The settings for the default scale.",
                                                             null,
                                                             typeof(PlotScaleTypeConverter),
                                                             false));
            // Label and Units are both LocalizedString values, so both are edited as localizable
            // text.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                             typeof(LocalizedString),
                                                             AppearanceCategoryName,
                                                             "Label",
                                                             GetDisplayablePropertyName("Label"),
                                                             "Text that describes the plot.",
                                                             null));
            // Color is created through CreateColoredPropertyDescriptor, which takes no property
            // type argument here, unlike the other entries.
            propertyDescriptors.Add(CreateColoredPropertyDescriptor(typeof(Plot),
                                                                    AppearanceCategoryName,
                                                                    "Color",
                                                                    GetDisplayablePropertyName("Color"),
                                                                    "Color of the plot."));
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                             typeof(bool),
                                                             AppearanceCategoryName,
                                                             "ShowSamples",
                                                             GetDisplayablePropertyName("ShowSamples"),
                                                             "Mark the samples on the plot.",
                                                             null));
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                             typeof(LocalizedString),
                                                             AppearanceCategoryName,
                                                             "Units",
                                                             GetDisplayablePropertyName("Units"),
                                                             "Text that describes the plot's units.",
                                                             null));
            // True draws straight lines between samples, suited to analog values; False draws
            // steps, suited to discrete ones.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                             typeof(bool),
                                                             AppearanceCategoryName,
                                                             "LinearInterpolate",
                                                             GetDisplayablePropertyName("LinearInterpolate"),
                                                             "If set to True, linear interpolation is used and lines are drawn between sample points. "
                                                             + "Otherwise, steps are drawn between sample points.  "
                                                             + "Linear interpolation is typically used with analog values, and not used with discrete values.",
                                                             null));
            // Shown under the shorter name Bold, registered in the constructor.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                             typeof(bool),
                                                             AppearanceCategoryName,
                                                             "BoldLineThickness",
                                                             GetDisplayablePropertyName("BoldLineThickness"),
                                                             "If set to True, the plot line will drawn bold to highlight it",
                                                             null));

            // Old plots get none of the next three entries, so for them the grid offers no way to
            // hide the plot, move its scale or turn its scale text; every other plot gets all
            // three.
            if (!plot.IsOldPlot)
            {
                propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                             typeof(bool),
                                                             AppearanceCategoryName,
                                                             "Show",
                                                             GetDisplayablePropertyName("Show"),
                                                             "Show/Hide the plot in the trend chart.",
                                                             null));
                propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                                 typeof(Plot.VerticalAxisPosition),
                                                                 AppearanceCategoryName,
                                                                 "ScalePosition",
                                                                 GetDisplayablePropertyName("ScalePosition"),
                                                                 "The position of the scale for the plot in the trend chart.",
                                                                 null));
                propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                                 typeof(Plot.Orientation),
                                                                 AppearanceCategoryName,
                                                                 "LabelOrientation",
                                                                 GetDisplayablePropertyName("LabelOrientation"),
                                                                 "Orientation of the plot scale text.",
                                                                 null));
            }

            // All three conditions must hold: design mode, an assigned localization add-in, and an
            // enumeration that can be localized. Because of short-circuiting, plot.Enumeration is
            // read only in design mode with the add-in present. In run mode, which
            // TrendChartPropertiesViewTypeDescriptorFactory uses, the entry never appears.
            if (mode == Mode.Design && LocalizationProvider.AddInAssigned && plot.Enumeration.CanLocalize)
            {
                propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                                 typeof(LocalizedEnumeration),
                                                                 AppearanceCategoryName,
                                                                 "Enumeration",
                                                                 GetDisplayablePropertyName("Enumeration"),
                                                                 "Localization indices for the enumeration.",
                                                                 null,
                                                                 null,
                                                                 true));
            }

            // A calculated plot gets only the expression entry in the data category; any other
            // plot gets the parameter and device entries instead, so the two cases never show
            // together.
            if (plot.IsCalculatedPlot)
            {
                // The expression is edited with ExpressionPropertyEditor, registered against the
                // Actipro grid's PropertyEditor base type.
                PropertyDescriptor expressionPropertyDescriptor = CreatePropertyDescriptorCustomEditor(typeof(Plot),
                                                                                   typeof(ExpressionEvaluator),
                                                                                   typeof(ExpressionPropertyEditor),
                                                                                   typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor),
                                                                                   DataCategoryName,
                                                                                   "Expression",
                                                                                   GetDisplayablePropertyName("Expression"),
                                                                                   "The mathmatical or logical expression used to calculate the values of the plot.");

                // The created descriptor is wrapped in ExpressionPropertyDescriptor before it is
                // added, so the grid sees the wrapper rather than the base class's descriptor.
                propertyDescriptors.Add(new ExpressionPropertyDescriptor(expressionPropertyDescriptor));
            }
            else
            {
                // ParameterName and DeviceName have no constructor mapping; their display names
                // Parameter Name and Device are given here directly instead of through
                // GetDisplayablePropertyName.
                propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                                 typeof(ParameterName),
                                                                 DataCategoryName,
                                                                 "ParameterName",
                                                                 "Parameter Name",
                                                                 "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.",
                                                                 null,
                                                                 null,
                                                                 true));
                propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Plot),
                                                                 typeof(DeviceName),
                                                                 DataCategoryName,
                                                                 "DeviceName",
                                                                 "Device",
                                                                 "The name of the device that provides the parameter.",
                                                                 null,
                                                                 null,
                                                                 true));
            }
            // The list is copied into an array for the PropertyDescriptorCollection constructor;
            // the result goes to InitializePropertyDescriptors in the constructor.
            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
