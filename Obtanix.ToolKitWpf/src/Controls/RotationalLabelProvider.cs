/*
 * Numeric axis labels that turn upright when the plot asks for it. When the provider is attached
 * to an axis, it installs a tick label style: rotation 0 by default and -90 degrees while the
 * plot's LabelOrientation is Vertical.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Controls
{
	public class RotationalLabelProvider : NumericLabelProvider
	{
		private readonly Obtanix.ToolKit.Tool.Plot _plot;

		public RotationalLabelProvider(Obtanix.ToolKit.Tool.Plot plot)
		{
			_plot = plot;
		}

		public override void Init(SciChart.Charting.Visuals.Axes.IAxisCore parentAxis)
		{
			// The base must run first so that ParentAxis is set before its style is replaced.
			base.Init(parentAxis);

			Setter defaultSetter = new Setter
			{
				Property = DefaultTickLabel.LayoutTransformProperty,
				Value = new RotateTransform(0),
			};

			Style s = new Style(typeof(DefaultTickLabel));
			s.Setters.Add(defaultSetter);

			DataTrigger dataTrigger = new DataTrigger
			{
				Binding = new Binding("LabelOrientation") { Source = _plot },
				Value = Obtanix.ToolKit.Tool.Plot.Orientation.Vertical,
			};

			Setter setter = new Setter
			{
				Property = DefaultTickLabel.LayoutTransformProperty,
				Value = new RotateTransform(-90),
			};

			dataTrigger.Setters.Add(setter);

			s.Triggers.Add(dataTrigger);

			// Replaces any tick label style the axis already had.
			this.ParentAxis.TickLabelStyle = s;
		}
	}
}
