/*
 * Implements edge snapping for the designer in two steps. A static AddSnapAligners call compares
 * the edges of the moving control (or its drop preview) with another control's, and adds one
 * aligner per edge pair closer than CurrentSnapInfo.SnapDistance. The caller then asks each
 * aligner to move the preview or resize the control onto the edge, and to show its line. Bounds
 * are compared in one shared space: the adorner parent for a drag, the window for a resize. Each
 * snap records its edge in CurrentSnapInfo.Instance, and subclasses supply only the line, through
 * AddAdorner and CalculateAdornerPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;

namespace Obtanix.ToolKitWpf.ToolDesigner.ComponentAlignment
{
    /// <summary>
    /// Snaps an edge of a control being dragged or resized (the aligning element) to an edge of
    /// another control in view (the stationary element) when the two come within the snap distance,
    /// and shows the alignment line while they line up. A right aligner lines an edge up with the
    /// stationary control's right side, a top aligner with its top. Holding Alt turns snapping off.
    /// </summary>
    internal abstract class ComponentSnapAligner
    {
        /// <summary>
        /// The control being moved or resized, the one it is lined up against, and which edge of
        /// each is used.
        /// </summary>
        private readonly FrameworkElement _aligningElement;
        private readonly FrameworkElement _stationaryElement;
        private readonly SnapMode _snapMode;

        protected ComponentSnapAligner(FrameworkElement aligningElement, FrameworkElement stationaryElement, SnapMode snapMode)
        {
            _aligningElement = aligningElement;
            _stationaryElement = stationaryElement;
            _snapMode = snapMode;
        }

        /// <summary>
        /// The ends of the alignment line, in the coordinates of the element the line is drawn on.
        /// </summary>
        protected Point AdornerPoint1 { get; set; }

        protected Point AdornerPoint2 { get; set; }

        /// <summary>
        /// Read at each snap, so pressing Alt mid-drag stops snapping from the next move on;
        /// aligners are still created.
        /// </summary>
        protected static bool SnappingDisabled => Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

        /// <summary>
        /// True for the modes that line up left or right sides, so the snapped coordinate is an X;
        /// all other modes snap a Y.
        /// </summary>
        private bool IsHorizontal => _snapMode == SnapMode.RightToRight || _snapMode == SnapMode.LeftToRight ||
                                     _snapMode == SnapMode.LeftToLeft || _snapMode == SnapMode.RightToLeft;

        /// <summary>
        /// The designed controls (elements whose Tag is a control) shown under the root, nested ones
        /// included.
        /// </summary>
        public static IEnumerable<FrameworkElement> FindAllVisibleDescendantsFromRoot(FrameworkElement root)
        {
            // A null root gives an empty list; the root itself is not tested, only its
            // descendants.
            var found = new List<FrameworkElement>();
            if (root != null)
            {
                AddVisibleDescendants(root, found);
            }
            return found;
        }

        /// <summary>
        /// Aligners for a drag: the preview's edges against the stationary control's, where they
        /// are within the snap distance.
        /// </summary>
        public static void AddSnapAligners(List<ComponentSnapAligner> aligners, FrameworkElement aligningElement, FrameworkElement stationaryElement,
            FrameworkElement adornerParent, DropPreviewAdorner dropPreviewAdorner)
        {
            // Nothing is added when either element is missing or a control would be aligned with
            // itself.
            if (aligningElement == null || stationaryElement == null || stationaryElement == aligningElement)
            {
                return;
            }
            // Both rectangles are brought into the adorner parent's coordinates so their edges can
            // be compared directly.
            var aligning = GetPreviewBounds(adornerParent, dropPreviewAdorner);
            var stationary = GetBounds(stationaryElement, adornerParent);
            // Four pairs are tried, and each may add its own aligner: right with right, the
            // preview's left with the stationary right, top with top, and the preview's bottom
            // with the stationary top.
            AddNear(aligners, aligningElement, stationaryElement, aligning.Right, stationary.Right, SnapMode.RightToRight);
            AddNear(aligners, aligningElement, stationaryElement, aligning.Left, stationary.Right, SnapMode.LeftToRight);
            AddNear(aligners, aligningElement, stationaryElement, aligning.Top, stationary.Top, SnapMode.TopToTop);
            AddNear(aligners, aligningElement, stationaryElement, aligning.Bottom, stationary.Top, SnapMode.BottomToTop);
        }

        /// <summary>
        /// Aligners for a resize: the cursor of the thumb tells which way the control is resized
        /// (a side-to-side cursor snaps the left or right side, an up-down cursor the top or
        /// bottom, a diagonal one both).
        /// </summary>
        public static void AddSnapAligners(List<ComponentSnapAligner> aligners, FrameworkElement aligningElement, FrameworkElement stationaryElement, Cursor cursor)
        {
            if (aligningElement == null || stationaryElement == null || stationaryElement == aligningElement)
            {
                return;
            }
            // The stationary control must be in the same window, because both bounds are taken in
            // the window's coordinates.
            var root = Window.GetWindow(aligningElement);
            if (root == null || !root.IsAncestorOf(stationaryElement))
            {
                return;
            }
            var aligning = GetBounds(aligningElement, root);
            var stationary = GetBounds(stationaryElement, root);
            // The thumb cursors set in SelectionAdorner decide the axes. A left or right thumb
            // (SizeWE) tests only X edges, a top or bottom thumb (SizeNS) only Y edges, and a
            // corner (SizeNWSE or SizeNESW) both.
            bool horizontal = cursor == Cursors.SizeWE || cursor == Cursors.SizeNWSE || cursor == Cursors.SizeNESW;
            bool vertical = cursor == Cursors.SizeNS || cursor == Cursors.SizeNWSE || cursor == Cursors.SizeNESW;
            if (horizontal)
            {
                AddNear(aligners, aligningElement, stationaryElement, aligning.Right, stationary.Right, SnapMode.RightToRight);
                AddNear(aligners, aligningElement, stationaryElement, aligning.Left, stationary.Right, SnapMode.LeftToRight);
            }
            if (vertical)
            {
                AddNear(aligners, aligningElement, stationaryElement, aligning.Top, stationary.Top, SnapMode.TopToTop);
                AddNear(aligners, aligningElement, stationaryElement, aligning.Bottom, stationary.Top, SnapMode.BottomToTop);
            }
        }

        /// <summary>
        /// Moves the preview so its edge lies on the stationary control's edge.
        /// </summary>
        public void MoveToSnapPosition(FrameworkElement adornerParent, DropPreviewAdorner dropPreviewAdorner)
        {
            // With Alt held, the preview stays where the drag put it and no snap is recorded.
            if (SnappingDisabled)
            {
                return;
            }
            var aligning = GetPreviewBounds(adornerParent, dropPreviewAdorner);
            double target = StationaryEdge(GetBounds(_stationaryElement, adornerParent));
            // Example: in LeftToRight, a preview left edge at 97 next to a stationary right edge
            // at 100 gives offset 3. The preview moves 3 to the right and X = 100 is recorded.
            double offset = target - AligningEdge(aligning);
            if (IsHorizontal)
            {
                dropPreviewAdorner.Left += offset;
                CurrentSnapInfo.Instance.SetX(target);
            }
            else
            {
                dropPreviewAdorner.Top += offset;
                CurrentSnapInfo.Instance.SetY(target);
            }
        }

        /// <summary>
        /// Resizes the aligning control (moving its left or top side, or changing its width or
        /// height) so its edge lies on the stationary control's edge.
        /// </summary>
        public void ResizeToSnapPosition(FrameworkElement adornerParent, SelectionService selectionService)
        {
            // Only a designed control (its Tag is an IControlDescriptor) that is in the current
            // selection is changed.
            if (SnappingDisabled || !(_aligningElement.Tag is IControlDescriptor descriptor) || !selectionService.SelectionContains(descriptor))
            {
                return;
            }
            var root = Window.GetWindow(_aligningElement);
            if (root == null)
            {
                return;
            }
            var aligning = GetBounds(_aligningElement, root);
            double target = StationaryEdge(GetBounds(_stationaryElement, root));
            // A positive change means the stationary edge lies to the right of or below the
            // aligning edge.
            double change = target - AligningEdge(aligning);
            var location = descriptor.Location;
            var size = descriptor.Size;
            switch (_snapMode)
            {
                case SnapMode.RightToRight:
                    // Example: width 50 and change 4 give width 54 with the left side fixed.
                    // Math.Max keeps every width or height at 1 or more, even for a large negative
                    // change.
                    descriptor.Size = new SerializableSize(Math.Max(1, size.Width + change), size.Height);
                    break;
                case SnapMode.LeftToRight:
                    // Moving the left side by the change and shrinking the width by the same
                    // amount keeps the right side in place: X 20, width 50 and change 3 give X 23,
                    // width 47.
                    descriptor.Location = new SerializablePoint(location.X + change, location.Y);
                    descriptor.Size = new SerializableSize(Math.Max(1, size.Width - change), size.Height);
                    break;
                case SnapMode.TopToTop:
                    // Same as above for the top edge: the bottom side stays in place.
                    descriptor.Location = new SerializablePoint(location.X, location.Y + change);
                    descriptor.Size = new SerializableSize(size.Width, Math.Max(1, size.Height - change));
                    break;
                case SnapMode.BottomToTop:
                    descriptor.Size = new SerializableSize(size.Width, Math.Max(1, size.Height + change));
                    break;
            }
            // The reached edge is recorded on the axis the mode snaps.
            if (IsHorizontal)
            {
                CurrentSnapInfo.Instance.SetX(target);
            }
            else
            {
                CurrentSnapInfo.Instance.SetY(target);
            }
        }

        /// <summary>
        /// Shows the alignment line of a resize on the adorned element (the root surface).
        /// </summary>
        public void AddAlignmentAdorner(AdornerLayer adornerLayer, FrameworkElement adornedElement)
        {
            // Both controls must be under the adorned element, since their bounds are taken in its
            // coordinates.
            if (!adornedElement.IsAncestorOf(_aligningElement) || !adornedElement.IsAncestorOf(_stationaryElement))
            {
                return;
            }
            AddAdorner(adornerLayer, adornedElement, GetBounds(_aligningElement, adornedElement), GetBounds(_stationaryElement, adornedElement));
        }

        /// <summary>
        /// Shows the alignment line of a drag on the adorned element (the root surface).
        /// </summary>
        public void AddAlignmentAdorner(AdornerLayer adornerLayer, FrameworkElement adornedElement, FrameworkElement adornerParent, DropPreviewAdorner dropPreviewAdorner)
        {
            if (!adornedElement.IsAncestorOf(_stationaryElement))
            {
                return;
            }
            // The preview is measured in the adorner parent's coordinates. If that parent lies
            // under the adorned element, it is carried up into the adorned element's coordinates;
            // otherwise it is used as it is.
            var preview = GetPreviewBounds(adornerParent, dropPreviewAdorner);
            if (adornerParent != adornedElement && adornedElement.IsAncestorOf(adornerParent))
            {
                preview = adornerParent.TransformToAncestor(adornedElement).TransformBounds(preview);
            }
            AddAdorner(adornerLayer, adornedElement, preview, GetBounds(_stationaryElement, adornedElement));
        }

        /// <summary>
        /// Adds the subclass's line adorner for the two rectangles, both in the adorned element's
        /// coordinates.
        /// </summary>
        protected abstract void AddAdorner(AdornerLayer adornerLayer, FrameworkElement adornedElement, Rect aligningBounds, Rect stationaryBounds);

        protected abstract void CalculateAdornerPoints(Rect aligningBounds, Rect stationaryBounds);

        /// <summary>
        /// The first half of the mode's name picks the moving edge; Top is the default, covering
        /// TopToTop and TopToBottom.
        /// </summary>
        private double AligningEdge(Rect aligning)
        {
            switch (_snapMode)
            {
                case SnapMode.RightToRight:
                case SnapMode.RightToLeft:
                    return aligning.Right;
                case SnapMode.LeftToRight:
                case SnapMode.LeftToLeft:
                    return aligning.Left;
                case SnapMode.BottomToTop:
                case SnapMode.BottomToBottom:
                    return aligning.Bottom;
                default:
                    return aligning.Top;
            }
        }

        /// <summary>
        /// The second half of the mode's name picks the stationary edge; Top is the default,
        /// covering TopToTop and BottomToTop.
        /// </summary>
        private double StationaryEdge(Rect stationary)
        {
            switch (_snapMode)
            {
                case SnapMode.RightToRight:
                case SnapMode.LeftToRight:
                    return stationary.Right;
                case SnapMode.LeftToLeft:
                case SnapMode.RightToLeft:
                    return stationary.Left;
                case SnapMode.BottomToBottom:
                case SnapMode.TopToBottom:
                    return stationary.Bottom;
                default:
                    return stationary.Top;
            }
        }

        private static void AddNear(List<ComponentSnapAligner> aligners, FrameworkElement aligningElement, FrameworkElement stationaryElement,
            double aligningEdge, double stationaryEdge, SnapMode snapMode)
        {
            // The comparison is strict, so an edge exactly SnapDistance away does not snap.
            if (Math.Abs(aligningEdge - stationaryEdge) >= CurrentSnapInfo.SnapDistance)
            {
                return;
            }
            // Only the two X modes produce a RightSnapAligner; every other mode gets a
            // TopSnapAligner.
            bool horizontal = snapMode == SnapMode.RightToRight || snapMode == SnapMode.LeftToRight;
            aligners.Add(horizontal
                ? (ComponentSnapAligner)new RightSnapAligner(aligningElement, stationaryElement, snapMode)
                : new TopSnapAligner(aligningElement, stationaryElement, snapMode));
        }

        private static Rect GetPreviewBounds(FrameworkElement adornerParent, DropPreviewAdorner dropPreviewAdorner)
        {
            // The preview's Bounds are taken in its adorned element's coordinates and carried up
            // into the adorner parent's when that element lies under it; otherwise they are
            // returned unchanged.
            var bounds = dropPreviewAdorner.Bounds;
            var adorned = dropPreviewAdorner.AdornedElement;
            if (adorned != adornerParent && adorned is Visual visual && adornerParent.IsAncestorOf(visual))
            {
                bounds = visual.TransformToAncestor(adornerParent).TransformBounds(bounds);
            }
            return bounds;
        }

        private static Rect GetBounds(FrameworkElement element, Visual ancestor)
        {
            // A rectangle at the origin with the element's render size, in the element's own
            // coordinates.
            var size = new Rect(element.RenderSize);
            // For the ancestor itself, or an element not under it, the local rectangle is returned
            // without a transform.
            if (element == ancestor || !ancestor.IsAncestorOf(element))
            {
                return size;
            }
            return element.TransformToAncestor(ancestor).TransformBounds(size);
        }

        private static void AddVisibleDescendants(DependencyObject parent, List<FrameworkElement> found)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement element)
                {
                    // An invisible element is skipped together with its whole subtree, since the
                    // continue comes before the recursion.
                    if (!element.IsVisible)
                    {
                        continue;
                    }
                    if (element.Tag is IControlDescriptor)
                    {
                        found.Add(element);
                    }
                }
                // Children that are not FrameworkElements are still searched, so controls nested
                // in plain visuals are found.
                AddVisibleDescendants(child, found);
            }
        }
    }
}
