// Stand-in for SciChart.Charting.Visuals.Annotations (not served): elements placed on a chart at data
// coordinates (009's warning, status image, bar label and reference line annotations derive from
// them). They hold their axis ids, coordinates and labels; placing and drawing them is not rebuilt.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum AnnotationCoordinateMode
    {
        Absolute,
        RelativeX,
        RelativeY
    }

    public enum HorizontalAnchorPoint
    {
        Left,
        Center
    }

    public enum VerticalAnchorPoint
    {
        Center,
        Bottom
    }

    /// <summary>The layer an annotation is drawn on.</summary>
    public enum AnnotationCanvas
    {
        AboveChart
    }

    public class AnnotationDragDeltaEventArgs : EventArgs
    {
    }

    public interface IAnnotation
    {
        string YAxisId { get; set; }

        AnnotationCoordinateMode CoordinateMode { get; set; }

        IComparable X1 { get; set; }

        IComparable Y1 { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }

    public abstract class AnnotationBase : ContentControl, IAnnotation, IHitTestable
    {
        public string YAxisId { get; set; } = Axes.AxisBase.DefaultAxisId;

        public AnnotationCoordinateMode CoordinateMode { get; set; }

        public IComparable X1 { get; set; }

        public IComparable Y1 { get; set; }

        /// <summary>The modifier surface of the chart the annotation is on; null until it is on one.</summary>
        public IChartModifierSurface ModifierSurface { get; internal set; }

        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            return HitTestableBounds.GetBounds(this, relativeTo);
        }
    }

    public class CustomAnnotation : AnnotationBase
    {
    }

    public class TextAnnotation : AnnotationBase
    {
    }

    public class AnnotationLabel : Control
    {
    }

    public abstract class LineAnnotationWithLabelsBase : AnnotationBase
    {
        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; } = new ObservableCollection<AnnotationLabel>();
    }

    public class HorizontalLineAnnotation : LineAnnotationWithLabelsBase
    {
    }

    public class VerticalLineAnnotation : LineAnnotationWithLabelsBase
    {
    }
}
