/*
 * A ListBox that generates MultiSelectionTreeViewItem containers, walks them as a tree, and keeps
 * its own SelectedItems collection in step with each item's IsSelected. Clicks reach
 * OnViewItemClicked, which picks single, Ctrl or Shift selection. Shift ranges run between
 * _lastClickedItem and the clicked item over the depth-first container list that
 * VisibleTreeViewItems rebuilds on each read. Key releases append mapped characters to
 * _searchCriteria and restart a 200 ms one-shot timer, whose elapse selects the first visible item
 * whose name starts with that text. A MouseDoubleClick setter injected into the item container
 * style raises the bubbling TreeViewItemDoubleClicked event.
 */
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Collections;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Obtanix.ToolKit;


namespace Obtanix.ToolKitWpf.Controls
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(TreeViewItem))]
    public class MultiSelectionTreeView : System.Windows.Controls.ListBox, IDisposable
    {
        /// <summary>
        /// Milliseconds of keyboard idle before the collected type-ahead text is searched; each
        /// mapped key release restarts the wait.
        /// </summary>
        private const int SearchTimeout = 200;

        /// <summary>
        /// Anchor for Shift ranges; it is null whenever the last click left its item unselected,
        /// and Shift-clicks then act as single selection.
        /// </summary>
        private MultiSelectionTreeViewItem _lastClickedItem;

        private Timer _searchTimer;

        /// <summary>
        /// Re-entrancy guard: OnItemContainerStyleChanged assigns ItemContainerStyle itself, which
        /// calls back into that method.
        /// </summary>
        private bool _modifyingItemContStyle;

        /// <summary>
        /// Characters collected by OnKeyUp since the last search; SearchTimerElapsed empties it
        /// after every search, found or not.
        /// </summary>
        private string _searchCriteria = string.Empty;

        /// <summary>
        /// Raised from this control for a double-click on a selected item; the original mouse event
        /// args are reused with only RoutedEvent swapped.
        /// </summary>
        public static readonly RoutedEvent TreeViewItemDoubleClickedEvent = EventManager.RegisterRoutedEvent(
                               "TreeViewItemDoubleClicked",RoutingStrategy.Bubble, typeof(MouseButtonEventHandler),
                               typeof(MultiSelectionTreeView));

        /// <summary>
        /// While false, Shift and Ctrl are ignored and every click is a single selection.
        /// </summary>
        public static readonly DependencyProperty AllowMultiSelectProperty =
            DependencyProperty.Register("AllowMultiSelect", typeof(Boolean), typeof(MultiSelectionTreeView),
                                        new PropertyMetadata(false));

        /// <summary>
        /// While false, a Shift range only includes items with the same ParentItemsControl as the
        /// anchor.
        /// </summary>
        public static readonly DependencyProperty AllowShiftSelectionAcrossParentsProperty =
            DependencyProperty.Register("AllowShiftSelectionAcrossParents", typeof(Boolean),
                                        typeof(MultiSelectionTreeView), new PropertyMetadata(true));

        public event MouseButtonEventHandler TreeViewItemDoubleClicked
        {
            add
            {
                AddHandler(TreeViewItemDoubleClickedEvent, value);
            }
            remove
            {
                RemoveHandler(TreeViewItemDoubleClickedEvent,value);
            }
        }

        public bool AllowMultiSelect
        {
            set
            {
                SetValue(AllowMultiSelectProperty, value);
            }

            get
            {
                return (bool)GetValue(AllowMultiSelectProperty);
            }
        }

        public bool AllowShiftSelectionAcrossParents
        {
            set
            {
                SetValue(AllowShiftSelectionAcrossParentsProperty, value);
            }
            get
            {
                return (bool)GetValue(AllowShiftSelectionAcrossParentsProperty);
            }
        }

        /// <summary>
        /// This collection, not the base ListBox selection, is what the methods here maintain; the
        /// Contains checks keep each item in it at most once.
        /// </summary>
        public ObservableCollection<MultiSelectionTreeViewItem> SelectedItems { get; private set; }

        public MultiSelectionTreeView()
        {
            SelectedItems = new ObservableCollection<MultiSelectionTreeViewItem>();
            InitializeSearchTimer();
        }

        /// <summary>
        /// Releases the search timer and clears the items source.
        /// </summary>
        public void Dispose()
        {
            // Removing the handler means an elapse that is already scheduled no longer runs the
            // search.
            _searchTimer.Elapsed -= SearchTimerElapsed;
            _searchTimer = null;
            ItemsSource = null;
        }

        /// <summary>
        /// Unselects all items from Selection.
        /// </summary>
        public void UnselectAll()
        {
            // Items can be containers themselves or data items; a data item is mapped to its
            // container, and one with no generated container is skipped. Each top-level container
            // clears its children before itself.
            if (Items != null && Items.Count > 0)
            {
                foreach (var item in Items)
                {
                    if (item is MultiSelectionTreeViewItem)
                    {
                        //For Parent
                        var viewItem = (MultiSelectionTreeViewItem)item;
                        viewItem.UnselectAllChildren();
                        viewItem.IsSelected = false;
                    }
                    else
                    {
                        var tvitem = ItemContainerGenerator.ContainerFromItem(item) as MultiSelectionTreeViewItem;
                        if (tvitem != null)
                        {
                            tvitem.UnselectAllChildren();
                            tvitem.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data items get a new MultiSelectionTreeViewItem, while items that already are one serve
        /// as their own container.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MultiSelectionTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is MultiSelectionTreeViewItem);
        }

        /// <summary>
        /// Keeps SelectedItems matching the item's current IsSelected; a null item is ignored.
        /// </summary>
        internal void OnSelectionChanges(MultiSelectionTreeViewItem viewItem)
        {
            if (viewItem == null)
                return;

            if (viewItem.IsSelected)
            {
                AddItemToSelection(viewItem);
            }
            else
            {
                RemoveItemFromSelection(viewItem);
            }
        }

        internal void OnViewItemClicked(MultiSelectionTreeViewItem viewItem)
        {
            if (AllowMultiSelect)
            {

                // Shift is checked first, so Shift+Ctrl behaves as a Shift click.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    ManageShiftSelection(viewItem);
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ManageCtrlSelection(viewItem);
                }
                else
                {
                    ManageSingleSelection(viewItem);
                }
            }
            else
            {
                ManageSingleSelection(viewItem);
            }

            // Set after the selection is applied, so a Ctrl-click that deselects an item also
            // clears the Shift anchor.
            _lastClickedItem = viewItem.IsSelected ? viewItem : null;
        }

        protected override void OnItemContainerStyleChanged(Style oldItemContainerStyle, Style newItemContainerStyle)
        {
            if (_modifyingItemContStyle)
            {
                return;
            }
            // Clearing the style also empties the old style's setters when it is not yet sealed, so
            // that Style object cannot be reused.
            if (newItemContainerStyle == null && oldItemContainerStyle != null)
            {
                // Clearing the old style's setters is only allowed while it is not sealed, hence
                // the check.
                if (!oldItemContainerStyle.IsSealed)
                    oldItemContainerStyle.Setters.Clear();
                base.OnItemContainerStyleChanged(oldItemContainerStyle, newItemContainerStyle);
                return;
            }

            // Building a new Style leaves the given Style untouched; that one may already be
            // sealed and reject added setters. The copy keeps the TargetType, BasedOn, setters and
            // triggers and adds the double-click EventSetter.
            Style newItemStyle = new Style(newItemContainerStyle.TargetType, newItemContainerStyle.BasedOn);
            // Set before the assignment below so the nested style-changed callback returns at once
            // instead of copying again.
            _modifyingItemContStyle = true;
            foreach (var setter in newItemContainerStyle.Setters)
            {
                newItemStyle.Setters.Add(setter);
            }
            foreach (var triggers in newItemContainerStyle.Triggers)
            {
                newItemStyle.Triggers.Add(triggers);
            }
            var mouseDblClickSetter = new EventSetter()
            {
                Event = Control.MouseDoubleClickEvent,
                Handler = new MouseButtonEventHandler(TreeViewItemMouseDoubleClick)
            };
            newItemStyle.Setters.Add(mouseDblClickSetter);
            ItemContainerStyle = newItemStyle;
            base.OnItemContainerStyleChanged(oldItemContainerStyle, newItemStyle);
            _modifyingItemContStyle = false;
        }

        private void AddItemToSelection(MultiSelectionTreeViewItem newItem)
        {
            if (!SelectedItems.Contains(newItem))
            {
                SelectedItems.Add(newItem);
            }
        }
        private void RemoveItemFromSelection(MultiSelectionTreeViewItem newItem)
        {
            if (SelectedItems.Contains(newItem))
            {
                SelectedItems.Remove(newItem);
            }
        }

        /// <summary>
        /// Acts on the item's current IsSelected: a selected item is added and UnselectAllChildren
        /// is called on it, otherwise the item is removed.
        /// </summary>
        private void ManageCtrlSelection(MultiSelectionTreeViewItem viewItem)
        {
            if (viewItem.IsSelected)
            {
                AddItemToSelection(viewItem);
                viewItem.UnselectAllChildren();
            }
            else
            {
                RemoveItemFromSelection(viewItem);
            }
        }

        private void ManageShiftSelection(MultiSelectionTreeViewItem viewItem)
        {
            // The anchor check must come first, because CanShiftSelect reads _lastClickedItem when
            // crossing parents is not allowed.
            if (_lastClickedItem == null || !CanShiftSelect(viewItem))
            {
                ManageSingleSelection(viewItem);
                return;
            }
            // Both positions come from the same depth-first list, so an item inside a collapsed or
            // ungenerated branch is missing and gives -1.
            int lastIndex = VisibleTreeViewItems.IndexOf(_lastClickedItem);
            int curIndex = VisibleTreeViewItems.IndexOf(viewItem);
            if (lastIndex < 0 || curIndex < 0)
            {
                ManageSingleSelection(viewItem);
                return;
            }
            // The lower index always goes first, so clicking above the anchor gives the same range
            // as clicking below it.
            if (lastIndex > curIndex)
            {
                SelectRange(curIndex, lastIndex, _lastClickedItem.ParentItemsControl);
            }
            else
            {
                SelectRange(lastIndex, curIndex, _lastClickedItem.ParentItemsControl);
            }
        }

        private void SelectRange(int lowIndex, int highIndex, ItemsControl parent)
        {
            // The loop stops before highIndex: with the anchor at 2 and the clicked item at 5, it
            // visits 2, 3 and 4.
            for (int index = lowIndex; index < highIndex; index++)
            {
                MultiSelectionTreeViewItem item = VisibleTreeViewItems[index];
                // Every visible item's Header is cast to ITreeNode here, so headers must implement
                // it; items whose MatchesCriteria is false are left out of the range.
                if (((ITreeNode)item.Header).MatchesCriteria && CanShiftSelect(item))
                {
                    item.IsSelected = true;
                    AddItemToSelection(item);
                    item.UnselectAllChildren();
                }
            }
        }

        /// <summary>
        /// Indicates if node can be part of shift selection
        /// </summary>

        private bool CanShiftSelect(MultiSelectionTreeViewItem viewItem)
        {
            // When crossing parents is not allowed, _lastClickedItem must be non-null;
            // ManageShiftSelection checks this before any call.
            if (AllowShiftSelectionAcrossParents)
            {
                return true;
            }

            return _lastClickedItem.ParentItemsControl == viewItem.ParentItemsControl;
        }
        private void ManageSingleSelection(MultiSelectionTreeViewItem viewItem)
        {
            // UnselectAll clears viewItem as well, so its state is saved first; an item that was
            // unselected ends with nothing selected at all.
            bool orgValue = viewItem.IsSelected;
            UnselectAll();
            if (orgValue)
            {
                viewItem.IsSelected = orgValue;
                AddItemToSelection(viewItem);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Stopping here and starting again below restarts the 200 ms wait on every mapped key,
            // e.g. "A" then "B" in quick succession searches for "AB". An unmapped key leaves the
            // timer stopped and keeps the collected text for the next mapped key.
            _searchTimer.Stop();
            var criteria = _keyToStringValueDictionary.ContainsKey(e.Key) ? _keyToStringValueDictionary[e.Key] : string.Empty;

            if (!string.IsNullOrEmpty(criteria))
            {
                _searchCriteria += criteria;
                _searchTimer.Start();
            }
        }

        /// <summary>
        /// This initializes the search timer
        /// </summary>
        private void InitializeSearchTimer()
        {
            _searchTimer = new Timer();
            _searchTimer.Interval = SearchTimeout;
            _searchTimer.Elapsed += SearchTimerElapsed;
            // With AutoReset false, each Start gives exactly one Elapsed.
            _searchTimer.AutoReset = false;
        }

        /// <summary>
        /// Fires when timer elapsed and selects the first visible item whose name starts with the typed text.
        /// </summary>
        private void SearchTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _searchTimer.Stop();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the container walk
            // and the selection changes are posted to the UI dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // IndexOf == 0 is a culture-aware, case-insensitive prefix test: "ab" matches
                // "Abacus" but not "Cab". The first match in depth-first order wins.
                MultiSelectionTreeViewItem item = VisibleTreeViewItems.FirstOrDefault(i => CultureInfo.CurrentCulture.CompareInfo.IndexOf(((ITreeNode)i.Header).Name, _searchCriteria, CompareOptions.IgnoreCase) == 0);
                if (item != null)
                {
                    UnselectAll();
                    item.IsSelected = true;
                    AddItemToSelection(item);
                    item.BringIntoView();
                }
                _searchCriteria = string.Empty;
            }));
        }

        private IList<MultiSelectionTreeViewItem> VisibleTreeViewItems
        {
            get
            {
                List<MultiSelectionTreeViewItem> treeViewItems = new List<MultiSelectionTreeViewItem>();
                // Top-level indexes from 0 up to the number of items that are ITreeNode are
                // visited; every read walks the whole tree again.
                AddAllTreeViewItems(null, Items.OfType<ITreeNode>().Count(), treeViewItems);
                return treeViewItems;
            }
        }
        private void AddVisibleChildren(MultiSelectionTreeViewItem parent, IList<MultiSelectionTreeViewItem> treeViewItems)
        {
            ITreeNode node = parent.Header as ITreeNode;
            // A header that is not an ITreeNode, or one with no children, ends recursion at this
            // item.
            if (node == null || node.ChildCount == 0)
            {
                return;
            }
            AddAllTreeViewItems(parent, node.ChildCount, treeViewItems);
        }

        private void AddAllTreeViewItems(MultiSelectionTreeViewItem parent, int nodeChildCount, IList<MultiSelectionTreeViewItem> treeViewItems)
        {
            for (int count = 0; count < nodeChildCount; count++)
            {
                // ContainerFromIndex returns null for a child whose container has not been
                // generated, such as one under a collapsed item, so that child and its subtree are
                // skipped.
                MultiSelectionTreeViewItem child = (parent == null) ? ItemContainerGenerator.ContainerFromIndex(count) as MultiSelectionTreeViewItem : parent.ItemContainerGenerator.ContainerFromIndex(count) as MultiSelectionTreeViewItem;
                if (child != null)
                {
                    treeViewItems.Add(child);
                    AddVisibleChildren(child, treeViewItems);
                }
            }
        }

        private void TreeViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MultiSelectionTreeViewItem listBoxItem = sender as MultiSelectionTreeViewItem;
            if(listBoxItem!=null)
            {
                if(listBoxItem.IsSelected)
                {
                    // The event is raised only when the item is both selected and in
                    // SelectedItems; double-clicks on other items do nothing here.
                    if(SelectedItems.Contains(sender))
                    {
                        e.RoutedEvent = TreeViewItemDoubleClickedEvent;
                        RaiseEvent(e);
                    }
                }
            }
        }
        /// <summary>
        /// Maps letters to upper-case text, top-row and numeric-pad digits to the same characters,
        /// Decimal and OemPeriod to "." and OemMinus and Subtract to "-". Keys not listed add
        /// nothing to the search, and the upper case does not matter because matching ignores case.
        /// </summary>
        private static Dictionary<Key, string> _keyToStringValueDictionary = new Dictionary<Key, string>
                                                                               {
                                                                                   {Key.A, "A"},
                                                                                   {Key.B, "B"},
                                                                                   {Key.C, "C"},
                                                                                   {Key.D, "D"},
                                                                                   {Key.Decimal, "."},
                                                                                   {Key.D0, "0"},
                                                                                   {Key.D1, "1"},
                                                                                   {Key.D2, "2"},
                                                                                   {Key.D3, "3"},
                                                                                   {Key.D4, "4"},
                                                                                   {Key.D5, "5"},
                                                                                   {Key.D6, "6"},
                                                                                   {Key.D7, "7"},
                                                                                   {Key.D8, "8"},
                                                                                   {Key.D9, "9"},
                                                                                   {Key.E, "E"},
                                                                                   {Key.F, "F"},
                                                                                   {Key.G, "G"},
                                                                                   {Key.H, "H"},
                                                                                   {Key.I, "I"},
                                                                                   {Key.J, "J"},
                                                                                   {Key.K, "K"},
                                                                                   {Key.L, "L"},
                                                                                   {Key.M, "M"},
                                                                                   {Key.N, "N"},
                                                                                   {Key.NumPad0, "0"},
                                                                                   {Key.NumPad1, "1"},
                                                                                   {Key.NumPad2, "2"},
                                                                                   {Key.NumPad3, "3"},
                                                                                   {Key.NumPad4, "4"},
                                                                                   {Key.NumPad5, "5"},
                                                                                   {Key.NumPad6, "6"},
                                                                                   {Key.NumPad7, "7"},
                                                                                   {Key.NumPad8, "8"},
                                                                                   {Key.NumPad9, "9"},
                                                                                   {Key.O, "O"},
                                                                                   {Key.OemMinus, "-"},
                                                                                   {Key.OemPeriod, "."},
                                                                                   {Key.P, "P"},
                                                                                   {Key.Q, "Q"},
                                                                                   {Key.R, "R"},
                                                                                   {Key.S, "S"},
                                                                                   {Key.Subtract, "-"},
                                                                                   {Key.T, "T"},
                                                                                   {Key.U, "U"},
                                                                                   {Key.V, "V"},
                                                                                   {Key.W, "W"},
                                                                                   {Key.X, "X"},
                                                                                   {Key.Y, "Y"},
                                                                                   {Key.Z, "Z"},
                                                                               };
    }
}
