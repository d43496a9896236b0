/*
 * Describes a data series to a property grid as seven editable entries, all in the appearance
 * category. Each entry names a DataSeries property, a value type and a display name taken from the
 * mappings registered in the constructor. Most entries use plain descriptors. The color uses a
 * dedicated color descriptor, and the two size values use a slider editor with a custom type
 * converter. The constructor must register the mappings before building the descriptors, because
 * display names are resolved through them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using ActiproSoftware.Windows.Controls.Grids.PropertyGridControl;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Describes the editor's view of a data series using a variety of editor controls.
    /// </summary>
    internal class DataSeriesTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// All name mappings are registered before InitializePropertyDescriptors runs, so each
        /// GetDisplayablePropertyName call below finds its entry.
        /// </summary>
        public DataSeriesTypeDescriptor(DataSeries dataSeries) : base()
        {
            // Add any text replacements for property names.
            this.AddPropertyNameMapping("Name", "Name");
            // Identity mappings such as this one still give every property below a registered
            // display name.
            this.AddPropertyNameMapping("Color", "Color");
            this.AddPropertyNameMapping("LineThickness", "Line Thickness");
            this.AddPropertyNameMapping("DataPointSize", "Data Point Size");
            this.AddPropertyNameMapping("IsClosed", "Is Closed");
            this.AddPropertyNameMapping("ShowDataPoints", "Show Data Points");
            this.AddPropertyNameMapping("ShowInLegend", "Show In Legend");

            // The descriptors are built once, here, so the property grid sees only this fixed set.
            this.InitializePropertyDescriptors(this.GetPropertyDescriptors(dataSeries));
        }

        /// <summary>
        /// Gets the property descriptors.
        /// </summary>
        /// <param name="dataSeries">The data series being described.</param>
        /// <returns>The collection of property descriptors.</returns>
        private PropertyDescriptorCollection GetPropertyDescriptors(DataSeries dataSeries)
        {
            // The list order is the entry order: Name as a localized string, Color through the
            // color descriptor, then LineThickness and DataPointSize. Those two are doubles edited
            // with SliderEditor and converted by PortionControlTypeConverter. The three bool flags
            // IsClosed, ShowDataPoints and ShowInLegend come last as plain descriptors. The list
            // is copied into an array because PropertyDescriptorCollection takes an array.
            return new PropertyDescriptorCollection(
                new List<PropertyDescriptor>
                {
                    this.CreatePropertyDescriptor(
                        typeof (DataSeries),
                        typeof (LocalizedString),
                        AppearanceCategoryName,
                        "Name",
                        this.GetDisplayablePropertyName("Name"),
                        "Text that describes the data series."),

                    this.CreateColoredPropertyDescriptor(typeof(DataSeries), AppearanceCategoryName, "Color", GetDisplayablePropertyName("Color"), "Color of the data series."),

                    this.CreatePropertyDescriptorCustomEditor(
                        typeof(DataSeries),
                        typeof(double),
                        typeof(SliderEditor),
                        typeof(PropertyEditor),
                        AppearanceCategoryName,
                        "LineThickness",
                        GetDisplayablePropertyName("LineThickness"),
                        "The thickness of the data series line on the chart.",
                        typeof (PortionControlTypeConverter)),

                    this.CreatePropertyDescriptorCustomEditor(
                        typeof(DataSeries),
                        typeof(double),
                        typeof(SliderEditor),
                        typeof(PropertyEditor),
                        AppearanceCategoryName,
                        "DataPointSize",
                        GetDisplayablePropertyName("DataPointSize"),
                        "The size of the data point on the chart.",
                        typeof (PortionControlTypeConverter)),

                    this.CreatePropertyDescriptor(
                        typeof (DataSeries),
                        typeof (bool),
                        AppearanceCategoryName,
                        "IsClosed",
                        GetDisplayablePropertyName("IsClosed"),
                        "Draws a line from the last point in the data series to the first."),

                    this.CreatePropertyDescriptor(
                        typeof (DataSeries),
                        typeof (bool),
                        AppearanceCategoryName,
                        "ShowDataPoints",
                        GetDisplayablePropertyName("ShowDataPoints"),
                        "Draws a point on the line for each point in the data series."),

                    this.CreatePropertyDescriptor(
                        typeof (DataSeries),
                        typeof (bool),
                        AppearanceCategoryName,
                        "ShowInLegend",
                        GetDisplayablePropertyName("ShowInLegend"),
                        "Shows the data series in the chart legend.")
                }.ToArray());
        }
    }
}
