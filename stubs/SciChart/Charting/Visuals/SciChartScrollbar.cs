// Stand-in for SciChart.Charting.Visuals.SciChartScrollbar (not served): the overview scrollbar of 009's
// ChartView, bound to an axis; the user drags it to move that axis's range (SelectedRangeChanged).
using System;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;

namespace SciChart.Charting.Visuals
{
    public class SciChartScrollbar : Control
    {
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(IAxis), typeof(SciChartScrollbar), new PropertyMetadata(null));

        public IAxis Axis
        {
            get { return (IAxis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        public event EventHandler<SelectedRangeChangedEventArgs> SelectedRangeChanged;
    }
}
