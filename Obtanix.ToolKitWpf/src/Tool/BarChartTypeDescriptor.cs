using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// A <see cref="BarChartTypeDescriptor"/> object is used to describe a <see cref="BarChartDescriptor"/> type.
	/// </summary>
	internal class BarChartTypeDescriptor : ControlDescriptorTypeDescriptor
	{
		/// <summary>
		/// Instantiate a new <see cref="BarChartTypeDescriptor"/> type.
		/// </summary>
		/// <param name="descriptor">The descriptor that this type describes.</param>
		public BarChartTypeDescriptor(BarChartDescriptor descriptor)
		{
			// Each raw property name is mapped to the label the property editor shows.
			// GetDisplayablePropertyName reads this table, so the mappings must be added before
			// InitializePropertyDescriptors runs.
			AddPropertyNameMapping("ChartTitle", "Chart Title");
			AddPropertyNameMapping("DisplayChartValues", "Display Chart Values");
			AddPropertyNameMapping("BarColor", "Bar Color");
			AddPropertyNameMapping("Orientation", "Chart Orientation");
			AddPropertyNameMapping("GridAxisTitle", "Grid Axis Title");
			AddPropertyNameMapping("ParameterNameAxisTitle", "Parameter Name Axis Title");
			AddPropertyNameMapping("HighValue", "High");
			AddPropertyNameMapping("LowValue", "Low");
			AddPropertyNameMapping("MajorGrid", "Major Grid");
			AddPropertyNameMapping("MinorGrid", "Minor Grid");
			// The descriptor argument is passed through but never read by GetPropertyDescriptors;
			// every property is described from the BarChartDescriptor type alone.
			InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
		}

		/// <summary>
		/// This method returns a <see cref="PropertyDescriptorCollection"/> that contains
		/// <see cref="PropertyDescriptor"/> objects that describe the public properties of
		/// the supplied <see cref="BarChartDescriptor"/>.
		/// </summary>
		/// <param name="descriptor">
		/// The descriptor whose properties are to be described.
		/// </param>
		/// <returns>
		/// A <see cref="PropertyDescriptorCollection"/> that contains <see cref="PropertyDescriptor"/>
		/// objects that describe the public properties of the supplied <see cref="BarChartDescriptor"/>.
		/// </returns>
		private PropertyDescriptorCollection GetPropertyDescriptors(BarChartDescriptor descriptor)
		{
			// The order of this list is the order the descriptors are handed to the editor.
			// Orientation sits near the end, after the shared help and priority entries, and Size
			// and Location come last.
			return new PropertyDescriptorCollection(new System.Collections.Generic.List<PropertyDescriptor>
			{
				CreateChartTitlePropertyDescriptor(),
				CreateDisplayChartValuesPropertyDescriptor(),
				CreateBarColorPropertyDescriptor(),
				CreateNumberFormatPropertyDescriptor(typeof(BarChartDescriptor)),
				CreateGridAxisTitlePropertyDescriptor(),
				CreateParameterAxisTitlePropertyDescriptor(),
				CreateLowValuePropertyDescriptor(),
				CreateHighValuePropertyDescriptor(),
				CreateMajorGridPropertyDescriptor(),
				CreateMinorGridPropertyDescriptor(),
				CreateHelpInformationPropertyDescriptor(typeof(BarChartDescriptor)),
				CreateUpdatePriorityPropertyDescriptor(typeof(BarChartDescriptor)),
				CreateOrientationPropertyDescriptor(),
				CreateSizePropertyDescriptor(typeof(BarChartDescriptor)),
				CreateLocationPropertyDescriptor(typeof(BarChartDescriptor))
			}.ToArray());
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.ChartTitle"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.ChartTitle"/> property.
		/// </returns>
		private PropertyDescriptor CreateChartTitlePropertyDescriptor()
		{
			// The chart title is a LocalizedString rather than a plain string, so it can be shown
			// in the user's language. It is grouped under the shared appearance category.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(LocalizedString), AppearanceCategoryName,
				"ChartTitle", GetDisplayablePropertyName("ChartTitle"), "The chart title.", true, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.DisplayChartValues"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.DisplayChartValues"/> property.
		/// </returns>
		private PropertyDescriptor CreateDisplayChartValuesPropertyDescriptor()
		{
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(bool), AppearanceCategoryName,
				"DisplayChartValues", GetDisplayablePropertyName("DisplayChartValues"), "Display value for charted parameters.", true, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.BarColor"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.BarColor"/> property.
		/// </returns>
		private PropertyDescriptor CreateBarColorPropertyDescriptor()
		{
			// KnownColor.Control is the colour the editor offers as the default for bars.
			return CreateColoredPropertyDescriptor(typeof(BarChartDescriptor), AppearanceCategoryName, "BarColor", GetDisplayablePropertyName("BarColor"),"Default bar color.", System.Drawing.KnownColor.Control);
		}


		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.Orientation"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.Orientation"/> property.
		/// </returns>
		private PropertyDescriptor CreateOrientationPropertyDescriptor()
		{
			// Orientation is the only chart-specific setting placed in the layout category, beside
			// size and location, rather than under appearance or scale.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(ChartOrientation), LayoutCategoryName, "Orientation",
				GetDisplayablePropertyName("Orientation"), "Choose between vertical or horizontal orientation.", true, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.GridAxisTitle"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.GridAxisTitle"/> property.
		/// </returns>
		private PropertyDescriptor CreateGridAxisTitlePropertyDescriptor()
		{
			// "Axis Title" is a literal category name, not a shared constant. Both axis titles
			// rely on it matching exactly so that they are grouped together.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(LocalizedString), "Axis Title",
				"GridAxisTitle", GetDisplayablePropertyName("GridAxisTitle"), "Grid Axis Title.", true, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.ParameterNameAxisTitle"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.ParameterNameAxisTitle"/> property.
		/// </returns>
		private PropertyDescriptor CreateParameterAxisTitlePropertyDescriptor()
		{
			// This entry shares the literal "Axis Title" category with the grid axis title above.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(LocalizedString), "Axis Title",
				"ParameterNameAxisTitle", GetDisplayablePropertyName("ParameterNameAxisTitle"), "Parameter Name Axis Title.", true, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.HighValue"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.HighValue"/> property.
		/// </returns>
		private PropertyDescriptor CreateHighValuePropertyDescriptor()
		{
			// HighValue is a DoubleValueSourceDescriptor, not a plain double, so the limit is
			// described by a value source. Unlike the appearance settings, it passes null where
			// those pass true.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(DoubleValueSourceDescriptor), "Scale",
				"HighValue", GetDisplayablePropertyName("HighValue"), "Set the high value of the bar graph.", null, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.LowValue"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.LowValue"/> property.
		/// </returns>
		private PropertyDescriptor CreateLowValuePropertyDescriptor()
		{
			// LowValue mirrors HighValue and shares the literal "Scale" category, so the two
			// limits appear together with the grid counts.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(DoubleValueSourceDescriptor), "Scale",
				"LowValue", GetDisplayablePropertyName("LowValue"), "Set the low value of the bar graph.", null, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.MajorGrid"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.MajorGrid"/> property.
		/// </returns>
		private PropertyDescriptor CreateMajorGridPropertyDescriptor()
		{
			// The major grid mark count is a plain int in the "Scale" category. Nothing here
			// restricts its range.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(int), "Scale", "MajorGrid",
				GetDisplayablePropertyName("MajorGrid"), "Grid Axis major grid mark count.", null, null, false, false);
		}

		/// <summary>
		/// Create a <see cref="PropertyDescriptor"/> object to describe
		/// the <see cref="BarChartDescriptor.MinorGrid"/> property.
		/// </summary>
		/// <returns>
		/// A <see cref="PropertyDescriptor"/> object that describes
		/// the <see cref="BarChartDescriptor.MinorGrid"/> property.
		/// </returns>
		private PropertyDescriptor CreateMinorGridPropertyDescriptor()
		{
			// The minor grid mark count follows the same shape as the major count.
			return CreatePropertyDescriptor(typeof(BarChartDescriptor), typeof(int), "Scale", "MinorGrid",
				GetDisplayablePropertyName("MinorGrid"), "Grid Axis minor grid mark count.", null, null, false, false);
		}
	}
}
