/*
 * Carries the data of one resize step from a thumb: the adorned element, the thumb that moved, and
 * the horizontal and vertical change. All four values are set once in the constructor and are
 * read-only after that.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// The event that is raised when a resize operation occurs on a resize thumb.
    /// </summary>
    public class SelectionAdornerEventArgs : EventArgs
    {
        public SelectionAdornerEventArgs
        (
            FrameworkElement adornedElement,
            Thumb            thumb,
            double           horzChange,
            double           vertChange
        )
        {
            AdornedElement   = adornedElement;
            ResizeThumb      = thumb;
            HorizontalChange = horzChange;
            VerticalChange   = vertChange;
        }



        public FrameworkElement AdornedElement   { get; }
        public Thumb            ResizeThumb      { get; }
        public double           HorizontalChange { get; }
        public double           VerticalChange   { get; }
    }
}
