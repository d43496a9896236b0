/*
 * Gives every row that implements IValuePositioner the same value left edge. Each child added to
 * the grid counts as loading until its Loaded event fires, and alignment is held back while any
 * row is still loading. Alignment runs when the last row loads, when a row raises
 * ValueAlignmentRequested, and on the first render after the children or the render size change,
 * which set the _alignRowValues flag.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

#endregion

namespace Obtanix.ToolKitWpf.Tool
{
/// <summary>   Row grid. </summary>
    public class RowGrid : System.Windows.Controls.Grid
    {
        /// <summary>
        /// Starts true so the first render aligns the rows.
        /// </summary>
        private bool _alignRowValues = true;

        /// <summary>   The loading rows. </summary>

        private List<FrameworkElement> _loadingRows = new List<FrameworkElement>();


        /// <summary>   Applies the row values. </summary>
        private void AlignRowsValue()
        {
            // While any added row has not raised Loaded this returns, and Row_Loaded calls it
            // again once the last one has.
            if (Children.Count == 0 || _loadingRows.Count > 0)
                return;

            // If no child implements IValuePositioner, nothing is assigned and this seed is never
            // applied.
            int minimumValueComponentLeftEdge = int.MaxValue;

            foreach (var aChild in Children)
            {
                var valuePositioner = aChild as IValuePositioner;
                if (valuePositioner != null)
                {
                    minimumValueComponentLeftEdge = Math.Min(minimumValueComponentLeftEdge, valuePositioner.PreferredValueComponentLeftEdge);
                }
            }

            foreach (var aChild in Children)
            {
                var valuePositioner = aChild as IValuePositioner;
                if (valuePositioner != null)
                {
                    // All positioners get the smallest preferred edge; for example, preferred
                    // edges 80, 120 and 95 set all three to 80.
                    valuePositioner.ValueComponentLeftEdge = minimumValueComponentLeftEdge;
                }
            }
        }

        /// <summary>   Executes the 'visual children changed' action. </summary>
        /// <param name="visualAdded">      The visual added. </param>
        /// <param name="visualRemoved">    The visual removed. </param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null)
            {
                var visualAddedFrameworkElement = visualAdded as FrameworkElement;
                if (visualAddedFrameworkElement != null)
                {
                    // The row stays in _loadingRows until Row_Loaded removes it.
                    _loadingRows.Add(visualAddedFrameworkElement);
                    visualAddedFrameworkElement.Loaded += Row_Loaded;
                }

                var valuePositioner = visualAdded as IValuePositioner;

                if (valuePositioner != null)
                {
                    // Unsubscribed again below, so a removed row no longer triggers alignment.
                    valuePositioner.ValueAlignmentRequested += AlignRowsValue;
                }
            }

            if (visualRemoved != null)
            {
                var valuePositioner = visualRemoved as IValuePositioner;

                if (valuePositioner != null)
                {
                    valuePositioner.ValueAlignmentRequested -= AlignRowsValue;
                }

                var visualRemovedFrameworkElement = visualRemoved as FrameworkElement;
                // Only rows still pending have a Loaded handler to detach.
                if (visualRemovedFrameworkElement != null && _loadingRows.Contains(visualRemovedFrameworkElement))
                {
                    _loadingRows.Remove(visualRemovedFrameworkElement);
                    visualRemovedFrameworkElement.Loaded -= Row_Loaded;
                }
            }

            // Setting the flag and invalidating the visual makes the next OnRender realign the
            // rows.
            _alignRowValues = true;
            InvalidateVisual();
        }

        /// <summary>   Row loaded. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>
        private void Row_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so each row leaves the pending list only once.
            _loadingRows.Remove((FrameworkElement)sender);
            ((FrameworkElement)sender).Loaded -= Row_Loaded;
            if (_loadingRows.Count == 0)
            {
                AlignRowsValue();
            }
        }
        #region Lifecycle

        /// <summary>   Executes the 'render' action. </summary>
        /// <param name="dc">   The Windows.Media.DrawingContext to process. </param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (_alignRowValues)
            {
                // The flag is cleared before aligning, so later renders skip the work until a
                // change sets it again.
                _alignRowValues = false;
                AlignRowsValue();
            }
        }

        /// <summary>   Executes the 'render size changed' action. </summary>
        /// <param name="sizeInfo">   The Windows.SizeChangedInfo to process. </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _alignRowValues = true;
        }

        #endregion

    }
}
