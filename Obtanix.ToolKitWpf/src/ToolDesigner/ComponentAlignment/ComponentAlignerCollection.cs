using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;

namespace Obtanix.ToolKitWpf.ToolDesigner.ComponentAlignment
{
    /// <summary>
    /// An Aligner class to handle the snap-to alignment characteristics of an entire control when aligned against potentially
    /// multiple neighbor controls.
    /// </summary>
    internal class ComponentAlignerCollection
    {
        private List<ComponentSnapAligner> _aligners = new List<ComponentSnapAligner>();
        private FrameworkElement _adornerParent;
        /// <summary>
        /// Static, so the guard is shared by every collection instance: while any collection is
        /// resizing, a resize request from any other collection is ignored too.
        /// </summary>
        private static bool _isResizingToSnapPosition = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentAlignerCollection(FrameworkElement adornerParent)
        {
            _adornerParent = adornerParent;
        }

        /// <summary>
        /// Add the SnapAlignment objects based on the position of the given FrameworkElement relative to the given FrameworkElement.
        /// </summary>
        public void AddSnapAligners(FrameworkElement aligningElement, FrameworkElement stationaryElement, DropPreviewAdorner dropPreviewAdorner)
        {
            // The aligner list is appended to and never cleared here; the same pair added twice
            // produces duplicate aligners.
            ComponentSnapAligner.AddSnapAligners(_aligners, aligningElement, stationaryElement, _adornerParent, dropPreviewAdorner);
        }

        public void AddSnapAligners(FrameworkElement aligningElement, FrameworkElement stationaryElement, Cursor cursor)
        {
            ComponentSnapAligner.AddSnapAligners(_aligners, aligningElement, stationaryElement, cursor);
        }

        public void MoveToSnapPosition(DropPreviewAdorner dropPreviewAdorner)
        {
            // Each aligner is applied in the order it was added, so a later aligner can override
            // the position set by an earlier one on the same axis.
            foreach (var snapAligner in _aligners)
            {
                snapAligner.MoveToSnapPosition(_adornerParent, dropPreviewAdorner);
            }
        }

        public void ResizeToSnapPosition(SelectionService selectionService)
        {
            // Resizing an element can raise further resize events that call back here; this guard
            // drops those nested calls instead of recursing.
            if (_isResizingToSnapPosition)
            {
                return;
            }

            _isResizingToSnapPosition = true;

            foreach (var snapAligner in _aligners)
            {
                snapAligner.ResizeToSnapPosition(_adornerParent, selectionService);
            }

            // Only reached on normal completion; if an aligner throws, the flag stays set and
            // every later resize from any collection returns early.
            _isResizingToSnapPosition = false;
        }

        /// <summary>
        /// Generate the aligner alignment adorners for the component.
        /// </summary>
        public void AddAlignmentAdorners(AdornerLayer adornerLayer, FrameworkElement adornedElement)
        {
            foreach (var snapAligner in _aligners)
            {
                snapAligner.AddAlignmentAdorner(adornerLayer, adornedElement);
            }
        }

        /// <summary>
        /// Generate the aligner alignment adorners for the component.
        /// </summary>
        public void AddAlignmentAdorners(AdornerLayer adornerLayer, FrameworkElement adornedElement, DropPreviewAdorner dropPreviewAdorner)
        {
            foreach (var snapAligner in _aligners)
            {
                snapAligner.AddAlignmentAdorner(adornerLayer, adornedElement, _adornerParent, dropPreviewAdorner);
            }
        }
    }
}
