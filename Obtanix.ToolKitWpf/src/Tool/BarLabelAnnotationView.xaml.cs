/*
 * Code-behind for a bar's label annotation. On each arrange, it shifts the content through
 * _translateTransform so that the label stays within the chart's ModifierSurface.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using SciChart.Charting.Visuals.Annotations;
namespace Obtanix.ToolKitWpf.Tool
{
    public partial class BarLabelAnnotationView
    {
        public BarLabelAnnotationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until the DataContext is a BarLabelAnnotationViewModel.
        /// </summary>
        private BarLabelAnnotationViewModel BarLabelAnnotationViewModel
        {
            get
            {
                return DataContext as BarLabelAnnotationViewModel;
            }
        }

        /// <summary>
        /// The base arrange runs untouched until both a bar view model and a ModifierSurface exist.
        /// When rotated, only overflow past the right edge is corrected: a surface 500 wide with a
        /// label right edge at 510 gives X = -10. Otherwise a label top at -6 gives Y = 6. The
        /// translation axis that is not used is reset to 0.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var barViewModel = BarLabelAnnotationViewModel?.BarViewModel;
            if (barViewModel == null || ModifierSurface == null)
            {
                return base.ArrangeOverride(arrangeBounds);
            }
            Rect annotationRect = GetBoundsRelativeTo(ModifierSurface);
            // If the chart is rotated so the labels are on the bottom try to keep the labels fully in view.
            if (barViewModel.ChartRotated)
            {
                _translateTransform.Y = 0;

                double mirrorPostion = ModifierSurface.ActualWidth - annotationRect.Right;
                
                _translateTransform.X = mirrorPostion < 0 ? mirrorPostion : 0;
            }
            else
            {
                _translateTransform.X = 0;

                _translateTransform.Y = annotationRect.Top < 0 ? Math.Abs(annotationRect.Top) : 0;
            }
            return base.ArrangeOverride(arrangeBounds);
        }
    }
}
