/*
 * On Init, the parent axis is given a tick-label style. Labels turn -90 degrees while the plot's
 * LabelOrientation equals VERTICAL and stay at 0 degrees otherwise. This style replaces any
 * TickLabelStyle the axis already had.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Numeric label provider setting the tick label's orientation based upon the label orientation.
    /// </summary>
    public class RotationalLabelProvider : NumericLabelProvider
    {
        private readonly Plot _plot;

        public RotationalLabelProvider(Plot plot)
        {
            _plot = plot;
        }

        public override void Init(IAxisCore parentAxis)
        {
            base.Init(parentAxis);

            // A LayoutTransform is used rather than a render transform, so WPF measures rotated
            // labels with their turned size.
            var labelStyler = new Style(typeof(DefaultTickLabel));
            var defaultOrientation = new Setter
            {
                Property = FrameworkElement.LayoutTransformProperty,
                Value = new RotateTransform(0)
            };
            labelStyler.Setters.Add(defaultOrientation);

            // The binding looks up LabelOrientation by name on the plot. The trigger's setter
            // applies only while the value equals VERTICAL. Otherwise the style's 0-degree setter
            // applies.
            var orientationTrigger = new DataTrigger
            {
                Binding = new Binding("LabelOrientation")
                {
                    Source = _plot
                },
                Value = Plot.Orientation.VERTICAL
            };
            var verticalOrientation = new Setter
            {
                Property = FrameworkElement.LayoutTransformProperty,
                Value = new RotateTransform(-90)
            };
            orientationTrigger.Setters.Add(verticalOrientation);

            labelStyler.Triggers.Add(orientationTrigger);

            // This must come after base.Init, which is what sets ParentAxis.
            ParentAxis.TickLabelStyle = labelStyler;
        }
    }
}
