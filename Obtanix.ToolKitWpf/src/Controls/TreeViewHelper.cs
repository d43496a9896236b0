/*
 * Provides two attached behaviours for tree views. IsMouseDirectlyOverItem is true only for the
 * innermost TreeViewItem under the mouse. Each mouse enter or leave on any item clears the
 * previous item, then raises a bubbling event from the element under the mouse, which the nearest
 * TreeViewItem catches and marks as current. SelectedItem gives a TreeView a bindable, settable
 * selected item, kept in step in both directions by a per-tree behaviour object stored in a static
 * dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// The one item currently reported as directly under the mouse, shared by every tree; null
        /// when there is none.
        /// </summary>
        private static TreeViewItem _currentItem = null;
        private static Dictionary<DependencyObject, TreeViewSelectedItemBehavior> _behaviors = new Dictionary<DependencyObject, TreeViewSelectedItemBehavior>();

        static TreeViewHelper()
        {
            // The final true makes the handler run even for events already marked handled, so no
            // mouse transition is missed.
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseEnterEvent,
               new MouseEventHandler(OnMouseTransition), true);
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseLeaveEvent,
               new MouseEventHandler(OnMouseTransition), true);

            // Registered on TreeViewItem, so the bubbling event is caught by the first item above
            // the element under the mouse.
            EventManager.RegisterClassHandler(typeof(TreeViewItem),
                UpdateOverItemEvent,
                new RoutedEventHandler(OnUpdateOverItem));
        }

        /// <summary>
        /// A read-only property with a coerce callback: its value is never set, only recomputed by
        /// coercion each time the property is invalidated.
        /// </summary>
        private static readonly DependencyPropertyKey IsMouseDirectlyOverItemKey =
               DependencyProperty.RegisterAttachedReadOnly(
                  "IsMouseDirectlyOverItem",
                  typeof(bool),
                  typeof(TreeViewHelper),
                  new FrameworkPropertyMetadata(null,
                     new CoerceValueCallback(CalculateIsMouseDirectlyOverItem)));

        public static readonly DependencyProperty IsMouseDirectlyOverItemProperty =
            IsMouseDirectlyOverItemKey.DependencyProperty;

        private static readonly RoutedEvent UpdateOverItemEvent =
            EventManager.RegisterRoutedEvent("UpdateOverItem",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(TreeViewHelper));

        public static bool GetIsMouseDirectlyOverItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseDirectlyOverItemProperty);
        }

        /// <summary>
        /// Ignores the base value and returns whether this item is the shared current item.
        /// </summary>
        private static object CalculateIsMouseDirectlyOverItem(
           DependencyObject item, object value)
        {
            if (item == _currentItem)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A class handler that runs on the nearest TreeViewItem the event reaches. It records that
        /// item, then invalidates it so that coercion now returns true.
        /// </summary>
        private static void OnUpdateOverItem(object sender, RoutedEventArgs args)
        {
            _currentItem = sender as TreeViewItem;

            _currentItem.InvalidateProperty(IsMouseDirectlyOverItemProperty);

            // stop the route at ItemsControl so that parent 
            // items do not get the empty UpdateOverItem event
            args.Handled = true;
        }

        /// <summary>
        /// First clears the old item: with _currentItem set to null, the old item's coercion
        /// returns false. Then the element directly under the mouse raises the event. If that
        /// element is inside no TreeViewItem, nothing catches the event and no item is current.
        /// </summary>
        private static void OnMouseTransition(object sender, MouseEventArgs args)
        {
            // capture the (previous) current item in 
            // a local variable, setting
            // _current to null so that the routed event that we 
            // are going to soon raise will have no current item

            lock (IsMouseDirectlyOverItemProperty)
            {
                if (_currentItem != null)
                {
                    TreeViewItem oldCurrent = _currentItem;
                    _currentItem = null;
                    oldCurrent.InvalidateProperty(IsMouseDirectlyOverItemProperty);
                }

                // DirectlyOver is usually an element inside an item's template, not the item
                // itself; bubbling carries the event up to the item.
                var current = Mouse.DirectlyOver as IInputElement;
                if (current != null)
                {
                    RoutedEventArgs newargs =
                        new RoutedEventArgs(TreeViewHelper.UpdateOverItemEvent);
                    current.RaiseEvent(newargs);
                }
            }
        }

        #region SelectedItem Property

        /// <summary>
        /// The default is a new object rather than null, so a first binding that sets null still
        /// counts as a change and runs the callback that sets up the behaviour.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
                    DependencyProperty.RegisterAttached("SelectedItem",
                    typeof(object), typeof(TreeViewHelper),
                    new UIPropertyMetadata(new object(), SelectedItemChanged));

        public static object GetSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Runs on every change, whether it comes from a binding or from the tree's own selection
        /// written back through SetSelectedItem. Targets that are not a TreeView are ignored.
        /// </summary>
        private static void SelectedItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is TreeView))
                return;

            // Creates one behaviour per tree on its first change. Loaded puts the entry back after
            // an unload, so later changes find it again.
            if (!_behaviors.ContainsKey(obj))
            {
                TreeView tree = (TreeView)obj;
                TreeViewSelectedItemBehavior behavior = new TreeViewSelectedItemBehavior(tree);
                _behaviors.Add(obj, behavior);
                // The entry is held only while the tree is loaded, so an unloaded tree can be collected.
                tree.Unloaded += (sender, args) => _behaviors.Remove(obj);
                tree.Loaded += (sender, args) => _behaviors[obj] = behavior;
            }

            TreeViewSelectedItemBehavior view = _behaviors[obj];
            view.ChangeSelectedItem(e.NewValue);
        }

        private class TreeViewSelectedItemBehavior
        {
            private TreeView _view;
            public TreeViewSelectedItemBehavior(TreeView view)
            {
                _view = view;

                // A user selection is written back into the attached property so a two-way binding
                // sees it. That write re-enters SelectedItemChanged, which selects the same item
                // again.
                _view.SelectedItemChanged += (sender, e) => SetSelectedItem(_view, e.NewValue);
            }

            internal void ChangeSelectedItem(object p)
            {
                // ContainerFromItem searches only the tree's top-level generator and only existing
                // containers. A nested item, or one whose container is not yet generated, gives
                // null and the request is dropped.
                TreeViewItem item = _view.ItemContainerGenerator.ContainerFromItem(p) as TreeViewItem;
                if (item != null)
                    item.IsSelected = true;
            }
        }

        #endregion
    }
}
