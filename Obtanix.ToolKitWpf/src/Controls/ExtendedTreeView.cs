using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// A tree view whose selected item can be bound (SelectedTreeItem, two-way) and that tells a
    /// selection the user made with the mouse or the keyboard (OnUserSelectedTreeViewItem) apart
    /// from one made in code, and a mouse button released over an item (OnHierarchyMouseUp).
    /// </summary>
    public class ExtendedTreeView : TreeView
    {
        public static readonly DependencyProperty SelectedTreeItemProperty = DependencyProperty.Register(
            "SelectedTreeItem", typeof(object), typeof(ExtendedTreeView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private bool _userInput;

        /// <summary>
        /// Raised when the user has selected an item with the mouse or the keyboard.
        /// </summary>
        public event Action OnUserSelectedTreeViewItem;

        /// <summary>
        /// Raised when a mouse button is released over an item of the tree.
        /// </summary>
        public event MouseEventHandler OnHierarchyMouseUp;

        /// <summary>
        /// The data item of the selected tree view item.
        /// </summary>
        public object SelectedTreeItem
        {
            get { return GetValue(SelectedTreeItemProperty); }
            set { SetValue(SelectedTreeItemProperty, value); }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            SelectedTreeItem = e.NewValue;
            if (_userInput)
            {
                OnUserSelectedTreeViewItem?.Invoke();
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            _userInput = true;
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// An item is selected on the button press, so the user's input ends with the release.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            _userInput = false;
            if (FindItem(e.OriginalSource as DependencyObject) != null)
            {
                OnHierarchyMouseUp?.Invoke(this, e);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            _userInput = true;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            _userInput = false;
        }

        private static TreeViewItem FindItem(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return element as TreeViewItem;
        }
    }
}
