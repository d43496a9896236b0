/*
 * Tree view item for a MultiSelectionTreeView: mouse presses set or clear IsSelected and report
 * the click to the nearest ancestor tree view, and clearing a subtree reports there too.
 * Containers generated for child items are of this same class, so the ancestor walks used for
 * these checks continue through every level.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    public class MultiSelectionTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Set when a press lands on an already selected item, so the click is reported on the next
        /// mouse up instead; cleared when that report is made.
        /// </summary>
        private bool _signalOnMouseUp;

        /// <summary>
        /// The children are laid out in the panel the searchable parameter tree brings items into
        /// view with, at every level of the tree.
        /// </summary>
        static MultiSelectionTreeViewItem()
        {
            var itemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(MyVirtualizingStackPanel)));
            // Sealing freezes the template so the single default instance can be shared by every
            // item.
            itemsPanel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(MultiSelectionTreeViewItem), new FrameworkPropertyMetadata(itemsPanel));
        }

        /// <summary>
        /// Gets the immediate parent ItemsControl of this object
        /// </summary>
        public ItemsControl ParentItemsControl
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this); }
        }

        /// <summary>
        /// Gets the ascendant MultipleSelectionTreeView
        /// </summary>
        public MultiSelectionTreeView ParentMultipleSelectionTreeView
        {
            get
            {
                ItemsControl parent = ParentItemsControl;
                // Climbs one container level per pass and yields null when no
                // MultiSelectionTreeView lies above, as for an item not yet in a tree.
                while (parent != null)
                {
                    var panel = parent as MultiSelectionTreeView;
                    if (panel != null)
                    {
                        return panel;
                    }
                    parent = ItemsControl.ItemsControlFromItemContainer(parent);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the immediate parent if it is an MultipleSelectionTreeViewItem
        /// </summary>
        public MultiSelectionTreeViewItem ParentMultipleSelectionTreeViewItem
        {
            get { return ParentItemsControl as MultiSelectionTreeViewItem; }
        }

        /// <summary>
        /// Recursively unselect its children and itself
        /// </summary>
        public void UnselectAllChildren()
        {
            if (Items != null && Items.Count > 0)
            {
                foreach (var child in Items)
                {
                    // A child may be its own container or a data item whose container is looked
                    // up; data items without a generated container, such as virtualized ones, are
                    // skipped.
                    if (child is MultiSelectionTreeViewItem)
                    {
                        var childItem = (MultiSelectionTreeViewItem) child;
                        // Each recursive call also reports to the tree view, so one notification
                        // is sent per visited item.
                        childItem.UnselectAllChildren();
                        childItem.IsSelected = false;
                    }
                    else
                    {
                        var childItem = ItemContainerGenerator.ContainerFromItem(child) as MultiSelectionTreeViewItem;
                        if (childItem != null)
                        {
                            childItem.UnselectAllChildren();
                            childItem.IsSelected = false;
                        }
                    }
                }
            }
            ParentMultipleSelectionTreeView.OnSelectionChanges(this);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MultiSelectionTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MultiSelectionTreeViewItem;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Ignored outside a MultiSelectionTreeView, for a right-button-only press, or when
            // Shift or Ctrl is held and any ancestor item is selected; Ctrl-clicking a child of a
            // selected item changes nothing.
            if (ParentMultipleSelectionTreeView == null ||
                (((e.LeftButton == MouseButtonState.Released) && (e.RightButton == MouseButtonState.Pressed)) ||
                 UserRequestingMultiSelection() && IsParentSelected()))
            {
                return;
            }

            // An unselected item is selected and reported at once; a selected one is reported on
            // mouse up, and with Ctrl held it is deselected first.
            if (!IsSelected)
            {
                IsSelected = true;
                ParentMultipleSelectionTreeView.OnViewItemClicked(this);
            }
            else
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    IsSelected = false;
                }
                _signalOnMouseUp = true;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (_signalOnMouseUp)
            {
                _signalOnMouseUp = false;
                ParentMultipleSelectionTreeView.OnViewItemClicked(this);
            }
        }

        private bool UserRequestingMultiSelection()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
                   Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        private bool IsParentSelected()
        {
            // Checks every ancestor item, not just the parent, stopping at the first container of
            // another type.
            MultiSelectionTreeViewItem parent = ParentMultipleSelectionTreeViewItem;
            while (parent != null)
            {
                if (parent.IsSelected)
                {
                    return true;
                }
                parent = parent.ParentMultipleSelectionTreeViewItem;
            }
            return false;
        }
    }
}
