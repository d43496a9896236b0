// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop (library not served): the attached properties that
// make an element a drag source (IsDragSource, DragHandler) or a drop target (IsDropTarget,
// DropHandler). A drag source starts a WPF drag of the payload its handler sets when the mouse moves
// far enough from an item pressed; a drop target hands each drag event, with a drop info carrying the
// dragged data, to its handler and applies the effects the handler sets. No adorner is drawn.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>
        /// The data format under which a drag started here carries its payload.
        /// </summary>
        public static readonly string DataFormat = DataFormats.GetDataFormat("GongSolutions.Wpf.DragDrop").Name;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        // The press that may start a drag, and the drag under way (one at a time).
        private static Point _dragStartPosition;
        private static DragInfo _pressedDragInfo;
        private static DragInfo _currentDragInfo;
        private static IDragSource _currentDragHandler;

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        #region Drag source

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSourceMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSourceMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSourceMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSourceMouseLeftButtonDown;
                element.PreviewMouseMove += DragSourceMouseMove;
                element.PreviewMouseLeftButtonUp += DragSourceMouseLeftButtonUp;
            }
        }

        private static IDragSource DragHandlerOf(UIElement element) => GetDragHandler(element) ?? DefaultDragHandler.Instance;

        /// <summary>
        /// A press on an item of the source may start a drag; the items it would drag are taken now,
        /// before the press changes the selection.
        /// </summary>
        private static void DragSourceMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            _pressedDragInfo = null;
            object item = ItemAt(e.OriginalSource as DependencyObject, element);
            if (item == null)
            {
                return;
            }

            IList selectedItems = (element as MultiSelector)?.SelectedItems ?? (element as ListBox)?.SelectedItems;
            IList sourceItems = selectedItems != null && selectedItems.Count > 1 && selectedItems.Contains(item)
                ? new ArrayList(selectedItems)
                : new ArrayList { item };
            _pressedDragInfo = new DragInfo(element, item, sourceItems);
            _dragStartPosition = e.GetPosition(element);
        }

        private static void DragSourceMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _pressedDragInfo = null;
        }

        private static void DragSourceMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var dragInfo = _pressedDragInfo;
            if (dragInfo == null || dragInfo.VisualSource != element || e.LeftButton != MouseButtonState.Pressed || _currentDragInfo != null)
            {
                return;
            }

            Vector distance = e.GetPosition(element) - _dragStartPosition;
            if (Math.Abs(distance.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(distance.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            _pressedDragInfo = null;
            var handler = DragHandlerOf(element);
            if (!handler.CanStartDrag(dragInfo))
            {
                return;
            }

            handler.StartDrag(dragInfo);
            if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
            {
                return;
            }

            _currentDragInfo = dragInfo;
            _currentDragHandler = handler;
            try
            {
                DragDropEffects result = System.Windows.DragDrop.DoDragDrop(element, new DataObject(DataFormat, dragInfo.Data), dragInfo.Effects);
                if (result == DragDropEffects.None)
                {
                    handler.DragCancelled();
                }

                handler.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception exception) when (handler.TryCatchOccurredException(exception))
            {
            }
            finally
            {
                _currentDragInfo = null;
                _currentDragHandler = null;
            }
        }

        /// <summary>
        /// The item of an items control whose container holds the element pressed; null when the
        /// press was beside every item.
        /// </summary>
        private static object ItemAt(DependencyObject pressed, UIElement source)
        {
            for (var current = pressed; current != null && current != source; current = ParentOf(current))
            {
                var owner = ItemsControl.ItemsControlFromItemContainer(current);
                if (owner != null)
                {
                    object item = owner.ItemContainerGenerator.ItemFromContainer(current);
                    if (item != DependencyProperty.UnsetValue)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        private static DependencyObject ParentOf(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }

            return (element as FrameworkContentElement)?.Parent ?? LogicalTreeHelper.GetParent(element);
        }

        #endregion

        #region Drop target

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.DragEnter -= DropTargetDragEnter;
            element.DragOver -= DropTargetDragOver;
            element.DragLeave -= DropTargetDragLeave;
            element.Drop -= DropTargetDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.DragEnter += DropTargetDragEnter;
                element.DragOver += DropTargetDragOver;
                element.DragLeave += DropTargetDragLeave;
                element.Drop += DropTargetDrop;
            }
        }

        private static void DropTargetDragEnter(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler != null)
            {
                handler.DragEnter(new DropInfo(e, _currentDragInfo));
                ApplyDragOver(handler, e);
            }
        }

        private static void DropTargetDragOver(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler != null)
            {
                ApplyDragOver(handler, e);
            }
        }

        private static void DropTargetDragLeave(object sender, DragEventArgs e)
        {
            GetDropHandler((UIElement)sender)?.DragLeave(new DropInfo(e, _currentDragInfo));
        }

        /// <summary>
        /// The handler is asked first, as on every drag over, whether it takes the data; only data it
        /// takes is dropped, and the drag source is told of the drop.
        /// </summary>
        private static void DropTargetDrop(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null)
            {
                return;
            }

            DropInfo dropInfo = ApplyDragOver(handler, e);
            if (dropInfo.NotHandled || dropInfo.Effects == DragDropEffects.None)
            {
                return;
            }

            handler.Drop(dropInfo);
            if (dropInfo.DragInfo != null)
            {
                _currentDragHandler?.Dropped(dropInfo);
            }
        }

        /// <summary>
        /// Asks the handler what the data over it would do; data it leaves NotHandled goes on to the
        /// drop targets around it.
        /// </summary>
        private static DropInfo ApplyDragOver(IDropTarget handler, DragEventArgs e)
        {
            var dropInfo = new DropInfo(e, _currentDragInfo);
            handler.DragOver(dropInfo);
            if (dropInfo.NotHandled)
            {
                e.Effects = DragDropEffects.None;
                return dropInfo;
            }

            e.Effects = dropInfo.Effects & e.AllowedEffects;
            e.Handled = true;
            return dropInfo;
        }

        #endregion
    }
}
