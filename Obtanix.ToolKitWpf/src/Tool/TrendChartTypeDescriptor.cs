/*
 * Describes a trend chart descriptor's editable properties for a property grid. The constructor
 * first registers display names for the property keys. It then builds a list of property
 * descriptors whose contents depend on the mode and on whether the chart is an old trend chart,
 * and hands that list to the base class. Each creator helper fetches its display name through
 * GetDisplayablePropertyName, using the same keys that were registered first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// TrendChart type descriptor
    /// </summary>
    class TrendChartTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Creates a new instance of the TrendChartTypeDescriptor class
        /// </summary>
        public TrendChartTypeDescriptor(TrendChartDescriptor descriptor, ControlDescriptorTypeDescriptor.Mode mode = Mode.Design)
        {
            // Each key here is looked up again by one of the creator methods below. Several
            // entries map a key to itself, so those names appear unchanged.
            AddPropertyNameMapping("LegendHeight", "Legend Height");
            AddPropertyNameMapping("PlotLegendConfiguration", "Plot Legend Configuration");
            AddPropertyNameMapping("TimeSpan", "TimeSpan");
            AddPropertyNameMapping("FileName", "FileName");
            AddPropertyNameMapping("Capacity", "Capacity");
            AddPropertyNameMapping("SampleRate", "Sample Rate");

            // This runs after the mappings are registered, so the helpers'
            // GetDisplayablePropertyName lookups happen after every name has been added.
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
        }

        #region Private Methods
        /// <summary>
        /// Time span, sample rate, file name and capacity are listed in every mode. Design mode
        /// adds size and location, plus legend height, plot legend configuration and help
        /// information when the chart is not an old trend chart. So a non-Design mode yields 4
        /// entries, Design mode with an old chart yields 6, and Design mode with a new chart yields
        /// 9.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(TrendChartDescriptor descriptor, Mode mode)
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();

            propertyDescriptors.Add(CreateTimeSpanPropertyDescriptor());
            propertyDescriptors.Add(CreateSampleRatePropertyDescriptor());
            propertyDescriptors.Add(CreateDataLogFileNamePropertyDescriptor());
            propertyDescriptors.Add(CreateCapacityPropertyDescriptor());

            // The legend-related and help entries are left out for old trend charts even in Design
            // mode.
            if (mode == Mode.Design && !descriptor.IsOldTrendChart)
            {
                propertyDescriptors.Add(CreateLegendHeightPropertyDescriptor());
                propertyDescriptors.Add(CreatePlotLegendConfigurationPropertyDescriptor());
                propertyDescriptors.Add(CreateHelpInformationPropertyDescriptor(typeof(TrendChartDescriptor)));
            }
            
            if (mode == Mode.Design)
            {
                propertyDescriptors.Add(CreateSizePropertyDescriptor(typeof(TrendChartDescriptor)));
                propertyDescriptors.Add(CreateLocationPropertyDescriptor(typeof(TrendChartDescriptor)));
            }

            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }

        private PropertyDescriptor CreateLegendHeightPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(TrendChartDescriptor), typeof(Int32), AppearanceCategoryName,
                                            "LegendHeight", GetDisplayablePropertyName("LegendHeight"), "The height, in pixels, of the legend", null,
                                            null, false, false);
        }

        private PropertyDescriptor CreatePlotLegendConfigurationPropertyDescriptor()
        {
            // The plot legend settings are edited through PlotLegendConfigurationEditor, which is
            // passed together with the Actipro grid PropertyEditor type.
            return CreatePropertyDescriptorCustomEditor(typeof(TrendChartDescriptor), 
                typeof(PlotLegendConfiguration),
                typeof(PlotLegendConfigurationEditor), 
                typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor), 
                AppearanceCategoryName,
                "PlotLegendConfiguration", 
                GetDisplayablePropertyName("PlotLegendConfiguration"), 
                "The configuration of the plot legend colmuns width, order and visibility.", 
                null,
                false, 
                false);
        }

        /// <summary>
        /// Uses the shorter overload with an empty description and the literal category "Time Span"
        /// rather than a base-class category name.
        /// </summary>
        private PropertyDescriptor CreateTimeSpanPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(TrendChartDescriptor), typeof(TimeSpan), "Time Span", "TimeSpan", GetDisplayablePropertyName("TimeSpan"), "");
        }

        private PropertyDescriptor CreateCapacityPropertyDescriptor()
        {
            // Capacity and FileName share the literal "Storage Type" category.
            return CreatePropertyDescriptor(typeof(TrendChartDescriptor), typeof(TimeSpan), "Storage Type", "Capacity", GetDisplayablePropertyName("Capacity"), "");
        }

        private PropertyDescriptor CreateDataLogFileNamePropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(TrendChartDescriptor), typeof(string), "Storage Type", "FileName", GetDisplayablePropertyName("FileName"), "");
        }

        private PropertyDescriptor CreateSampleRatePropertyDescriptor()
        {
            // Along with legend height, this uses the longer overload. The slot after the
            // description gets 100 here, where legend height passes null.
            return CreatePropertyDescriptor(typeof(TrendChartDescriptor), typeof(Int32), DataCategoryName, "SampleRate",
                                            GetDisplayablePropertyName("SampleRate"), "The time, in milliseconds, between data samples",
                                            100, null, false, false);
        }

        #endregion
    }
}
