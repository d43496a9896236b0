/*
 * Builds the property-grid description of an XY chart's descriptor, deciding which chart settings
 * appear, under which category and label, with which editor and default. The constructor first
 * registers a display label for each property name and then builds a fixed collection of property
 * descriptors that replaces the inherited one through InitializePropertyDescriptors. The label
 * registrations must come first, because every entry in the collection asks
 * GetDisplayablePropertyName for its label while the list is built. Two private helpers shorten
 * the repeated shapes: one makes double-valued slider properties with a range and an optional
 * default, and the other makes line-style properties with their own type converter. The remaining
 * entries use creation helpers inherited from ControlDescriptorTypeDescriptor, and the list ends
 * with the help, size and location entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Obtanix.ToolKitWpf.Tool
{
    using System.ComponentModel.DataAnnotations;

    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

    using Obtanix.ToolKit.LineStyles;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKitWpf.ToolDesigner;
    using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

    /// <summary>
    /// Type descriptor for <see cref="XYChartViewDescriptor" />.
    /// </summary>
    internal class XYChartTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        #region Constants and Fields

        /// <summary>
        /// Legend property category name.
        /// </summary>
        private const string LegendCategoryName = "Legend";

        /// <summary>
        /// Grid appearance property category name.
        /// </summary>
        private const string GridAppearanceCategoryName = "Grid Appearance";

        /// <summary>
        /// Horizontal axis property category name.
        /// </summary>
        private const string HorzAxisCategoryName = "Horizontal Axis";

        /// <summary>
        /// Vertical axis property category name.
        /// </summary>
        private const string VertAxisCategoryName = "Vertical Axis";

        /// <summary>
        /// The descriptor.
        /// </summary>
        private readonly XYChartViewDescriptor _descriptor;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XYChartTypeDescriptor"/> class. 
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        public XYChartTypeDescriptor(XYChartViewDescriptor descriptor)
            : base(descriptor)
        {
            // Keeps the chart descriptor this type descriptor was created for; the same instance
            // is also handed to the base constructor and to GetPropertyDescriptors below.
            this._descriptor = descriptor;

            // Each mapping pairs a property name with the label shown in the grid. All of them
            // must be registered before GetPropertyDescriptors runs at the end of this
            // constructor, since each entry reads its label through GetDisplayablePropertyName
            // while the list is built.
            this.AddPropertyNameMapping("BackgroundFill", "Background Fill");
            this.AddPropertyNameMapping("BorderFill", "Border Fill");
            this.AddPropertyNameMapping("BorderThickness", "Border Thickness");
            // Title itself has no mapping here; its entry below is created through
            // CreatePropertyDescriptorDefaultDisplayName and never asks for a mapped label.
            this.AddPropertyNameMapping("TitleColor", "Title Color");
            this.AddPropertyNameMapping("TitleSize", "Title Size");
            // AxisTitleSize is a single setting for both axis titles, so it stays in the
            // component-wide appearance group and does not get one label per axis.
            this.AddPropertyNameMapping("AxisTitleSize", "Axis Title Size");
            // Legend settings get short labels such as "Position" because they are listed under
            // the "Legend" category, which already tells the user what the label refers to.
            this.AddPropertyNameMapping("LegendPosition", "Position");
            this.AddPropertyNameMapping("LegendTextColor", "Text Color");
            this.AddPropertyNameMapping("LegendTextSize", "Text Size");
            this.AddPropertyNameMapping("LegendBorderColor", "Border Color");
            this.AddPropertyNameMapping("LegendBackgroundFill", "Background Fill");
            // These grid labels repeat text used elsewhere, such as "Border Color" and "Background
            // Fill". Each key is still distinct, and the entries sit in the "Grid Appearance"
            // category, so equal label text causes no clash between keys.
            this.AddPropertyNameMapping("GridBorderColor", "Border Color");
            this.AddPropertyNameMapping("GridBorderThickness", "Border Thickness");
            this.AddPropertyNameMapping("GridBorderStyle", "Border Style");
            this.AddPropertyNameMapping("GridBackgroundFill", "Background Fill");
            this.AddPropertyNameMapping("GridLineColor", "Line Color");
            this.AddPropertyNameMapping("GridLineThickness", "Line Thickness");
            this.AddPropertyNameMapping("GridLineStyle", "Line Style");

            // The horizontal-axis block maps each key to a short label; the "Horizontal Axis"
            // category supplies the axis name in the grid.
            this.AddPropertyNameMapping("HorizontalAxisTitle", "Title");
            this.AddPropertyNameMapping("HorizontalAxisMin", "Minimum");
            this.AddPropertyNameMapping("HorizontalAxisMax", "Maximum");
            // The interval is labelled "Division Interval" because its description below calls it
            // the distance between grid lines along this axis.
            this.AddPropertyNameMapping("HorizontalAxisInterval", "Division Interval");
            this.AddPropertyNameMapping("HorizontalAxisColor", "Color");
            this.AddPropertyNameMapping("HorizontalAxisMarkerLength", "Marker Length");
            this.AddPropertyNameMapping("HorizontalAxisMarkerThickness", "Marker Thickness");
            this.AddPropertyNameMapping("HorizontalAxisNumberFormat", "Number Format");
            // The text-size key is labelled "Marker Label Size"; its slider description below
            // treats it as the layout space taken by the axis labels, not as a font size.
            this.AddPropertyNameMapping("HorizontalAxisTextSize", "Marker Label Size");
            this.AddPropertyNameMapping("ShowHorizontalAxisLine", "Show Axis Line");

            // The vertical-axis block uses the same label texts as the horizontal one, key for
            // key. The two sets differ only by their keys and by the "Vertical Axis" category
            // their entries are placed in.
            this.AddPropertyNameMapping("VerticalAxisTitle", "Title");
            this.AddPropertyNameMapping("VerticalAxisMin", "Minimum");
            this.AddPropertyNameMapping("VerticalAxisMax", "Maximum");
            this.AddPropertyNameMapping("VerticalAxisInterval", "Division Interval");
            this.AddPropertyNameMapping("VerticalAxisColor", "Color");
            this.AddPropertyNameMapping("VerticalAxisMarkerLength", "Marker Length");
            this.AddPropertyNameMapping("VerticalAxisMarkerThickness", "Marker Thickness");
            this.AddPropertyNameMapping("VerticalAxisNumberFormat", "Number Format");
            this.AddPropertyNameMapping("VerticalAxisTextSize", "Marker Label Size");
            // After this last mapping every key requested through GetDisplayablePropertyName in
            // the list has been registered, so the collection can now be built.
            this.AddPropertyNameMapping("ShowVerticalAxisLine", "Show Axis Line");

            // replace the main properties collection with our custom one.
            InitializePropertyDescriptors(this.GetPropertyDescriptors(descriptor));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Get the list of descriptors for the user control.
        /// </summary>
        /// <param name="descriptor">XYChartViewDescriptor descriptor</param>
        /// <returns>XYChartViewDescriptor descriptor list</returns>
        private PropertyDescriptorCollection GetPropertyDescriptors(XYChartViewDescriptor descriptor)
        {
            return new PropertyDescriptorCollection(
                new List<PropertyDescriptor>
                    {
                        this.CreateGradientPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            AppearanceCategoryName,
                            "BackgroundFill",
                            GetDisplayablePropertyName("BackgroundFill"),
                            "The background fill style of the overall component."),
                            
                        this.CreateGradientPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            AppearanceCategoryName,
                            "BorderFill",
                            GetDisplayablePropertyName("BorderFill"),
                            "The border fill style of the overall component."),

                         this.CreatePropertyDescriptorSliderEditor(
                             AppearanceCategoryName,
                             "BorderThickness",
                             GetDisplayablePropertyName("BorderThickness"),
                             "The thickness of the chart's overall border.",
                             0,
                             20,
                             10d),

                         this.CreatePropertyDescriptorDefaultDisplayName(
                             typeof(XYChartViewDescriptor),
                             typeof(Obtanix.Localize.LocalizedString),
                             AppearanceCategoryName,
                             "Title",
                             "The text that describes the chart.",
                             string.IsNullOrEmpty(descriptor.Title.LocalizationIndex)),

                        this.CreateColoredPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            AppearanceCategoryName,
                            "TitleColor",
                            GetDisplayablePropertyName("TitleColor"),
                            "The color of chart title."),

                        this.CreatePropertyDescriptorSliderEditor(
                            AppearanceCategoryName,
                            "TitleSize",
                            GetDisplayablePropertyName("TitleSize"),
                            "The amount of space that the title uses in the layout of the component.",
                            0,
                            100,
                            25d),

                        this.CreatePropertyDescriptorSliderEditor(
                            AppearanceCategoryName,
                            "AxisTitleSize",
                            GetDisplayablePropertyName("AxisTitleSize"),
                            "The amount of space that the horizontal and vertical title uses in the layout of the component.",
                            0,
                            100,
                            25d),

                        this.CreatePropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            typeof(LegendPosition),
                            LegendCategoryName,
                            "LegendPosition",
                            GetDisplayablePropertyName("LegendPosition"),
                            "The position and orientation of the legend.",
                            LegendPosition.BottomLeft),
                            
                        this.CreateColoredPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            LegendCategoryName,
                            "LegendTextColor",
                            GetDisplayablePropertyName("LegendTextColor"),
                            "The legend text color."),
        
                        this.CreatePropertyDescriptorSliderEditor(
                            LegendCategoryName,
                            "LegendTextSize",
                            GetDisplayablePropertyName("LegendTextSize"),
                            "The legend text font size.",
                            1,
                            60,
                            10d),
                             
                        this.CreateColoredPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            LegendCategoryName,
                            "LegendBorderColor",
                            GetDisplayablePropertyName("LegendBorderColor"),
                            "The legend border color."),
                             
                        this.CreateGradientPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            LegendCategoryName,
                            "LegendBackgroundFill",
                            GetDisplayablePropertyName("BackgroundFill"),
                            "The background fill style of the legend."),
                             
                        this.CreateColoredPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            GridAppearanceCategoryName,
                            "GridBorderColor",
                            GetDisplayablePropertyName("GridBorderColor"),
                            "The color of the chart grid's border."),
                             
                        this.CreatePropertyDescriptorSliderEditor(
                            GridAppearanceCategoryName,
                            "GridBorderThickness",
                            GetDisplayablePropertyName("GridBorderThickness"),
                            "The thickness of the chart grid's border.",
                            0,
                            10,
                            0d),

                        this.CreateLineStylePropertyDescriptor(
                            GridAppearanceCategoryName,
                            "GridBorderStyle",
                            GetDisplayablePropertyName("GridBorderStyle"),
                            "The style of the chart grid's border."),

                        this.CreateGradientPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            GridAppearanceCategoryName,
                            "GridBackgroundFill",
                            GetDisplayablePropertyName("GridBackgroundFill"),
                            "The background fill style of the chart grid."),

                        this.CreateColoredPropertyDescriptor(
                            typeof(XYChartViewDescriptor),
                            GridAppearanceCategoryName,
                            "GridLineColor",
                            GetDisplayablePropertyName("GridLineColor"),
                            "The color of the chart's grid lines."),

                        this.CreatePropertyDescriptorSliderEditor(
                            GridAppearanceCategoryName,
                            "GridLineThickness",
                            GetDisplayablePropertyName("GridLineThickness"),
                            "The thickness of the chart's grid lines.",
                            0,
                            5,
                            1d),

                        this.CreateLineStylePropertyDescriptor(
                            GridAppearanceCategoryName,
                            "GridLineStyle",
                            GetDisplayablePropertyName("GridLineStyle"),
                            "The style of the chart surface's grid lines."), 

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(Obtanix.Localize.LocalizedString),
                             HorzAxisCategoryName,
                             "HorizontalAxisTitle",
                             GetDisplayablePropertyName("HorizontalAxisTitle"),
                             "The text that describes the horizontal axis.",
                             string.IsNullOrEmpty(descriptor.HorizontalAxisTitle.LocalizationIndex)),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(double),
                             HorzAxisCategoryName,
                             "HorizontalAxisMin",
                             GetDisplayablePropertyName("HorizontalAxisMin"),
                             "The minimum range of the horizontal axis.",
                             true),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(double),
                             HorzAxisCategoryName,
                             "HorizontalAxisMax",
                             GetDisplayablePropertyName("HorizontalAxisMax"),
                             "The maximum range of the horizontal axis.",
                             true),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(double),
                             HorzAxisCategoryName,
                             "HorizontalAxisInterval",
                             GetDisplayablePropertyName("HorizontalAxisInterval"),
                             "The distance between the horizontal axis grid lines.",
                             true),

                         this.CreateColoredPropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             HorzAxisCategoryName,
                             "HorizontalAxisColor",
                             GetDisplayablePropertyName("HorizontalAxisColor"),
                             "The color of the horizonal axis tick marks and labels."),

                         this.CreatePropertyDescriptorSliderEditor(
                             HorzAxisCategoryName,
                             "HorizontalAxisMarkerLength",
                             GetDisplayablePropertyName("HorizontalAxisMarkerLength"),
                             "The length of the tick marks along horizonal axis.",
                             0,
                             20,
                             7d),

                         this.CreatePropertyDescriptorSliderEditor(
                             HorzAxisCategoryName,
                             "HorizontalAxisMarkerThickness",
                             GetDisplayablePropertyName("HorizontalAxisMarkerThickness"),
                             "The thickness of the tick marks along horizonal axis.",
                             0,
                             5,
                             1d),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(NumberFormat),
                             HorzAxisCategoryName,
                             "HorizontalAxisNumberFormat",
                             GetDisplayablePropertyName("HorizontalAxisNumberFormat"),
                             "The number format of the horizonal axis labels."),

                         this.CreatePropertyDescriptorSliderEditor(
                             HorzAxisCategoryName,
                             "HorizontalAxisTextSize",
                             GetDisplayablePropertyName("HorizontalAxisTextSize"),
                             "The amount of space that the horizontal axis labels use in the layout of the component.",
                             0,
                             100,
                             25d),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(bool),
                             HorzAxisCategoryName,
                             "ShowHorizontalAxisLine",
                             GetDisplayablePropertyName("ShowHorizontalAxisLine"),
                             "Controls whether to show the horizonal axis line."),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(Obtanix.Localize.LocalizedString),
                             VertAxisCategoryName,
                             "VerticalAxisTitle",
                             GetDisplayablePropertyName("VerticalAxisTitle"),
                             "The text that describes the vertical axis.",
                             string.IsNullOrEmpty(descriptor.VerticalAxisTitle.LocalizationIndex)),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(double),
                             VertAxisCategoryName,
                             "VerticalAxisMin",
                             GetDisplayablePropertyName("VerticalAxisMin"),
                             "The minimum range of the vertical axis.",
                             true),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(double),
                             VertAxisCategoryName,
                             "VerticalAxisMax",
                             GetDisplayablePropertyName("VerticalAxisMax"),
                             "The maximum range of the vertical axis.",
                             true),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(double),
                             VertAxisCategoryName,
                             "VerticalAxisInterval",
                             GetDisplayablePropertyName("VerticalAxisInterval"),
                             "The distance between the vertical axis grid lines.",
                             true),

                         this.CreateColoredPropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             VertAxisCategoryName,
                             "VerticalAxisColor",
                             GetDisplayablePropertyName("VerticalAxisColor"),
                             "The color of the horizonal axis tick marks and labels."),

                         this.CreatePropertyDescriptorSliderEditor(
                             VertAxisCategoryName,
                             "VerticalAxisMarkerLength",
                             GetDisplayablePropertyName("VerticalAxisMarkerLength"),
                             "The length of the tick marks along horizonal axis.",
                             0,
                             20,
                             7d),

                         this.CreatePropertyDescriptorSliderEditor(
                             VertAxisCategoryName,
                             "VerticalAxisMarkerThickness",
                             GetDisplayablePropertyName("VerticalAxisMarkerThickness"),
                             "The thickness of the tick marks along horizonal axis.",
                             0,
                             5,
                             1d),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(NumberFormat),
                             VertAxisCategoryName,
                             "VerticalAxisNumberFormat",
                             GetDisplayablePropertyName("VerticalAxisNumberFormat"),
                             "The number format of the horizonal axis labels."),

                         this.CreatePropertyDescriptorSliderEditor(
                             VertAxisCategoryName,
                             "VerticalAxisTextSize",
                             GetDisplayablePropertyName("VerticalAxisTextSize"),
                             "The amount of space that the vertical axis labels use in the layout of the component.",
                             0,
                             100,
                             32d),

                         this.CreatePropertyDescriptor(
                             typeof(XYChartViewDescriptor),
                             typeof(bool),
                             VertAxisCategoryName,
                             "ShowVerticalAxisLine",
                             GetDisplayablePropertyName("ShowVerticalAxisLine"),
                             "Controls whether to show the horizonal axis line."),

                        // Add the default property descriptors from the base class
                        this.CreateHelpInformationPropertyDescriptor(typeof(XYChartViewDescriptor)),
                        this.CreateSizePropertyDescriptor(typeof(XYChartViewDescriptor)),
                        this.CreateLocationPropertyDescriptor(typeof(XYChartViewDescriptor))
                    }.ToArray());
        }

        /// <summary>
        /// Create a property that uses a slider editor.
        /// </summary>
        /// <param name="category">Category of the property.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="displayName">display name of the property.</param>
        /// <param name="description">Description of the property.</param>
        /// <param name="minimumRange">The minimum range.</param>
        /// <param name="maximumRange">The maximum range.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Modified property descriptor collection</returns>
        private PropertyDescriptor CreatePropertyDescriptorSliderEditor(
            string category, 
            string propertyName, 
            string displayName, 
            string description, 
            double minimumRange, 
            double maximumRange,
            object defaultValue = null)
        {
            // Collects the metadata the grid reads for this entry; the list is turned into an
            // array only when the descriptor is created below.
            var attributes = new List<Attribute>();
            // Category groups the entry with its siblings, for example "Legend" for
            // LegendTextSize, whose slider runs from 1 to 60.
            attributes.Add(new CategoryAttribute(category));
            // The display name comes from the caller, usually the label returned by
            // GetDisplayablePropertyName for the same key.
            attributes.Add(new DisplayNameAttribute(displayName));
            attributes.Add(new DescriptionAttribute(description));
            // Names SliderEditor as the editor for this entry in the Actipro property grid, so the
            // value is edited with a slider rather than as free text.
            attributes.Add(new EditorAttribute(typeof(SliderEditor), typeof(PropertyEditor)));
            // Every slider entry shares PortionControlTypeConverter for converting between the
            // double value and what the grid displays.
            attributes.Add(new TypeConverterAttribute(typeof(PortionControlTypeConverter)));
            // Stores the caller's bounds on the entry. For example, TitleSize gets 0 and 100 and
            // GridLineThickness gets 0 and 5.
            attributes.Add(new RangeAttribute(minimumRange, maximumRange));

            // Only null skips the default. A zero default such as GridBorderThickness's 0d is a
            // non-null boxed double, so it still gets a DefaultValueAttribute.
            if (defaultValue != null)
            {
                // The attribute holds the boxed value exactly as passed. Passing a double keeps
                // its type equal to the property's double type.
                attributes.Add(new DefaultValueAttribute(defaultValue));
            }

            // The component type and the property type are fixed here, so this helper serves only
            // double-valued properties of XYChartViewDescriptor. The name must match a real
            // property on that type, for example "LegendTextSize".
            return TypeDescriptor.CreateProperty(
                typeof(XYChartViewDescriptor),
                propertyName,
                typeof(double),
                attributes.ToArray());
        }

        /// <summary>
        /// Create a line style property descriptor.
        /// </summary>
        /// <param name="category">Category of the property.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="displayName">display name of the property.</param>
        /// <param name="description">Description of the property.</param>
        /// <param name="includeInSmartTag">Optional parameter to include in the smart tag.</param>
        /// <returns>Modified property descriptor collection</returns>
        private PropertyDescriptor CreateLineStylePropertyDescriptor(
            string category,
            string propertyName,
            string displayName,
            string description,
            bool includeInSmartTag = false)
        {
            // Delegates to the inherited CreatePropertyDescriptor with SerializableLineStyle as
            // the property type and SerializableLineStyleTypeConverter as the converter, so both
            // grid style entries share the same conversion. includeInSmartTag keeps its default of
            // false for GridBorderStyle and GridLineStyle, since neither caller passes it.
            return
                this.CreatePropertyDescriptor(
                    typeof(XYChartViewDescriptor),
                    typeof(SerializableLineStyle),
                    category,
                    propertyName,
                    displayName,
                    description,
                    includeInSmartTag,
                    typeof(SerializableLineStyleTypeConverter));
        }

        #endregion
    }
}
