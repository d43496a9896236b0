/*
 * Describes a data point to a property grid as exactly two editable entries, its horizontal and
 * vertical coordinates, both in the "Data Points" category. Before describing them, it registers a
 * type descriptor provider for the given pages view model on each coordinate object, so the
 * editors for those values are described in the context of that view model. Name mappings are
 * added before the descriptors are built, because the display names are looked up through them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.PlottingData;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Describes the editor's view of a data point using a variety of editor controls.
    /// </summary>
    internal class DataPointTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Mappings must come first, since GetPropertyDescriptors resolves display names through
        /// GetDisplayablePropertyName.
        /// </summary>
        public DataPointTypeDescriptor(DataPoint dataPoint, PagesViewModel pagesViewModel) : base()
        {
            // Add any text replacements for property names.
            this.AddPropertyNameMapping("XDescriptor", "Horizontal Coordinate");
            this.AddPropertyNameMapping("YDescriptor", "Vertical Coordinate");

            this.InitializePropertyDescriptors(this.GetPropertyDescriptors(dataPoint, pagesViewModel));
        }

        /// <summary>
        /// Gets the property descriptors.
        /// </summary>
        /// <param name="dataPoint">The data point being described.</param>
        /// <returns>The collection of property descriptors.</returns>
        private PropertyDescriptorCollection GetPropertyDescriptors(DataPoint dataPoint, PagesViewModel pagesViewModel)
        {
            var propertyDescriptors = new List<PropertyDescriptor>();

            // Providers are attached to the coordinate instances themselves, not to their type, so
            // only this point's descriptors get the view-model-aware factory.
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(pagesViewModel), dataPoint.XDescriptor);
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(pagesViewModel), dataPoint.YDescriptor);

            // Both coordinates are typed as DoubleValueSourceDescriptor, which the description
            // text says may hold either a number or a parameter name.
            propertyDescriptors.Add(
                this.CreatePropertyDescriptor(
                    typeof(DataPoint),
                    typeof(DoubleValueSourceDescriptor),
                    "Data Points",
                    "XDescriptor",
                    this.GetDisplayablePropertyName("XDescriptor"),
                    "The horizontal coordinate for the data point.  Can be a float or a parameter name."));

            propertyDescriptors.Add(
                this.CreatePropertyDescriptor(
                    typeof(DataPoint),
                    typeof(DoubleValueSourceDescriptor),
                    "Data Points",
                    "YDescriptor",
                    this.GetDisplayablePropertyName("YDescriptor"),
                    "The vertical coordinate for the data point.  Can be a float or a parameter name."));

            // Entry order here is the order of the returned collection: horizontal first, then
            // vertical.
            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
