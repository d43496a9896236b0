/*
 * Wraps a multi-selection tree and a search box in a WPF user control, exposing templating and
 * sizing properties and re-raising the tree's double-click and Delete key as bubbling routed
 * events. The constructor subscribes to the inner tree's events, and Dispose detaches them and
 * disposes the tree. On load it queues a dispatcher callback that walks the tree, realizing
 * containers along expanded or selected branches, to find the item whose data context is Tag and
 * scroll it into view. Selection is read from the inner tree on every access and returned as data
 * contexts rather than containers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for SearchableParameterTreeView.xaml
    /// </summary>
    public partial class SearchableParameterTreeView : UserControl
    {
        #region Private Members

        /// <summary>
        /// Both events bubble, so handlers can be attached on any ancestor. They carry plain
        /// RoutedEventArgs with no item data, so listeners read SelectedItem or SelectedItems to
        /// learn what was acted on.
        /// </summary>
        public static readonly RoutedEvent TreeViewDoubleClickedEvent = EventManager.RegisterRoutedEvent( "TreeViewDoubleClicked", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( SearchableParameterListView ) );
        public static readonly RoutedEvent TreeViewDeleteKeyPressedEvent = EventManager.RegisterRoutedEvent( "TreeViewDeleteKeyPressed", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( SearchableParameterListView ) );

        public static readonly DependencyProperty TreeViewItemTemplateProperty =
            DependencyProperty.Register( "TreeViewItemTemplate", typeof( HierarchicalDataTemplate ), typeof( SearchableParameterTreeView ) );

        public static readonly DependencyProperty TreeViewItemStyleProperty =
            DependencyProperty.Register( "TreeViewItemStyle", typeof( Style ), typeof( SearchableParameterTreeView ) );

        public static readonly DependencyProperty TreeItemTemplateSelectorProperty =
            DependencyProperty.Register( "TreeItemTemplateSelector", typeof( DataTemplateSelector ), typeof( SearchableParameterTreeView ) );

        /// <summary>
        /// Registered without metadata, so the value is 0.0 until set.
        /// </summary>
        public static readonly DependencyProperty SearchBarMinHeightProperty =
            DependencyProperty.Register( "SearchBarMinHeight", typeof( double ), typeof( SearchableParameterTreeView ) );

        /// <summary>
        /// Defaults to 12.0 when the property is never set.
        /// </summary>
        public static readonly DependencyProperty SearchBoxFontSizeProperty =
            DependencyProperty.Register( "SearchBoxFontSize", typeof( double ), typeof( SearchableParameterTreeView ), new PropertyMetadata( 12.0 ) );

        #endregion

        #region Routed Events

        public event RoutedEventHandler TreeViewDoubleClicked
        {
            add => AddHandler( TreeViewDoubleClickedEvent, value );
            remove => RemoveHandler( TreeViewDoubleClickedEvent, value );
        }

        public event RoutedEventHandler TreeViewDeleteKeyPressed
        {
            add => AddHandler( TreeViewDeleteKeyPressedEvent, value );
            remove => RemoveHandler( TreeViewDeleteKeyPressedEvent, value );
        }

        #endregion

        #region Constructors

        public SearchableParameterTreeView()
        {
            InitializeComponent();

            // The handlers are attached after InitializeComponent because _treeView only exists
            // once the XAML has loaded. Dispose removes exactly these two handlers.
            _treeView.TreeViewItemDoubleClicked += TreeViewItemDoubleClick;
            _treeView.KeyDown += TreeViewKeyDown;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Detaches both handlers before disposing the inner tree, so no further double-click or
        /// key events reach this control. Nothing in this class calls it, so the owner has to.
        /// </summary>
        public void Dispose()
        {
            _treeView.TreeViewItemDoubleClicked -= TreeViewItemDoubleClick;
            _treeView.KeyDown -= TreeViewKeyDown;
            _treeView.Dispose();
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// The lookup is queued at DataBind priority rather than run inline, so it runs after this
        /// handler returns. If Tag is null or no matching container is found, nothing is scrolled.
        /// </summary>
        private void UserControlLoaded( object sender, RoutedEventArgs e )
        {
            // Updating selection using the Tag property
            Dispatcher.CurrentDispatcher.BeginInvoke( new Action( () =>
            {
                if ( Tag != null )
                {
                    // Make sure the selected item is brought into view
                    var selected = GetTreeViewItem( _treeView, Tag );
                    if ( selected != null )
                    {
                        selected.BringIntoView();
                    }
                }
            } ), DispatcherPriority.DataBind );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Searches depth first for the container whose DataContext is reference-equal to item. At
        /// each level it realizes each child container in index order and descends into the first
        /// one that is expanded or selected. It returns that branch's result, even if null, without
        /// trying later siblings. For example, with roots A collapsed, B expanded and C expanded,
        /// only B is searched, so an item under C yields null.
        /// </summary>
        private TreeViewItem GetTreeViewItem( ItemsControl container, object item )
        {
            if ( container == null )
            {
                return null;
            }

            // A match on the top-level tree itself casts to null, because the tree is not a
            // TreeViewItem.
            if ( container.DataContext == item )
            {
                return container as TreeViewItem;
            }

            // Expand current container
            var vp = GetVirtualizingPanel( container );
            int count = container.Items.Count;
            for ( int i = 0; i < count; i++ )
            {
                // Scrolling index i into view makes the virtualizing panel generate its container.
                // Without this, ContainerFromIndex returns null for off-screen children.
                vp.BringIntoView( i );
                // The direct cast throws if the generated container is not a TreeViewItem.
                var sub_container = ( TreeViewItem ) container.ItemContainerGenerator.ContainerFromIndex( i );
                if ( sub_container != null )
                {
                    if ( sub_container.IsExpanded || sub_container.IsSelected )
                    {
                        return GetTreeViewItem( sub_container, item );
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applies the container's template so that its ItemsPresenter exists. It first tries the
        /// template part named ItemsHost, then searches the visual tree. If the presenter is still
        /// missing, it forces a layout pass and searches again.
        /// </summary>
        private MyVirtualizingStackPanel GetVirtualizingPanel( ItemsControl container )
        {
            container.ApplyTemplate();
            var itemsPresenter = (ItemsPresenter) container.Template.FindName( "ItemsHost", container );
            if ( itemsPresenter != null )
            {
                itemsPresenter.ApplyTemplate();
            }
            else
            {
                itemsPresenter = FindVisualChild<ItemsPresenter>( container );
                if ( itemsPresenter == null )
                {
                    container.UpdateLayout();
                    itemsPresenter = FindVisualChild<ItemsPresenter>( container );
                }
            }

            // The presenter's first visual child is taken as the items panel. If the presenter is
            // still null, this call throws.
            var itemsPanel = ( Panel ) System.Windows.Media.VisualTreeHelper.GetChild( itemsPresenter, 0 );
            // Ensure that the generator for this panel has been created

            UIElementCollection children = itemsPanel.Children;

            // The direct cast means every items panel in the tree must be a
            // MyVirtualizingStackPanel; any other panel type throws InvalidCastException.
            return ( MyVirtualizingStackPanel ) itemsPanel;
        }

        /// <summary>
        /// Pre-order search: each child is tested before its own subtree, so the first match in
        /// visual order wins. The visual passed in is never tested itself, and the method returns
        /// null when there is no match.
        /// </summary>
        private T FindVisualChild<T>( System.Windows.Media.Visual visual ) where T : System.Windows.Media.Visual
        {
            for ( int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount( visual ); i++ )
            {
                var child = ( System.Windows.Media.Visual ) System.Windows.Media.VisualTreeHelper.GetChild( visual, i );
                if ( child != null )
                {
                    var correctlyTyped = child as T;
                    if ( correctlyTyped != null )
                    {
                        return correctlyTyped;
                    }

                    var descendent = FindVisualChild<T>( child );
                    if ( descendent != null )
                    {
                        return descendent;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Template to use for TreeView items. This takes precedence over TreeViewItemStyle.
        /// </summary>
        public HierarchicalDataTemplate TreeViewItemTemplate
        {
            get => ( HierarchicalDataTemplate ) GetValue( TreeViewItemTemplateProperty );
            set => SetValue( TreeViewItemTemplateProperty, value );
        }

        /// <summary>
        /// Style to use for TreeView items.
        /// </summary>
        public Style TreeViewItemStyle
        {
            get => ( Style ) GetValue( TreeViewItemStyleProperty );
            set => SetValue( TreeViewItemStyleProperty, value );
        }

        /// <summary>
        /// The TreeViewItem that is selected.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                // Returns the DataContext of the first entry in the inner tree's selection, or
                // null when nothing is selected. With multi-select enabled, this is only the first
                // entry in that collection's order.
                if ( _treeView.SelectedItems.Count > 0 )
                {
                    return _treeView.SelectedItems[0].DataContext;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        ///  A data template selector to allow for different node types to use
        ///  different templates in the tree view.
        /// </summary>
        public DataTemplateSelector TreeItemTemplateSelector
        {
            get => ( DataTemplateSelector ) GetValue( TreeItemTemplateSelectorProperty );
            set => SetValue( TreeItemTemplateSelectorProperty, value );
        }
        
        /// <summary>
        /// The minimum height for the search bar.
        /// </summary>
        public double SearchBarMinHeight
        {
            get => ( double ) GetValue( SearchBarMinHeightProperty );
            set => SetValue( SearchBarMinHeightProperty, value );
        }

        /// <summary>
        /// The font size for the search box text.
        /// </summary>
        public double SearchBoxFontSize
        {
            get => ( double ) GetValue( SearchBoxFontSizeProperty );
            set => SetValue( SearchBoxFontSizeProperty, value );
        }

        /// <summary>
        /// Gets a collection of the selected items.  This list is not updated automatically.
        /// </summary>
        public IEnumerable<object> SelectedItems
        {
            get
            {
                // Convert the internal selected items container to a normal list of objects.
                IList<object> selectedItems = new List<object>();
                // The explicit loop type casts each selected entry to MultiSelectionTreeViewItem.
                foreach ( MultiSelectionTreeViewItem item in _treeView.SelectedItems )
                {
                    selectedItems.Add( item.DataContext );
                }

                return selectedItems;
            }
        }

        /// <summary>
        /// If true, allows selecting multiple items in the tree.
        /// </summary>
        public bool AllowMultiSelect
        {
            // Forwarded straight to the inner tree rather than backed by a dependency property, so
            // it cannot be the target of a binding.
            get => _treeView.AllowMultiSelect;
            set => _treeView.AllowMultiSelect = value;
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Called when a command is issued to focus the search box.
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event arguments.</param>
        private void CanFocusSearchBox( object sender, CanExecuteRoutedEventArgs e )
        {
            // Always executable, so the focus gesture works whatever the control's state.
            e.CanExecute = true;
        }

        /// <summary>
        /// Called when the key gesture is pressed to set focus to the serach box.
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event arguments.</param>
        private void FocusSearchBox( object sender, ExecutedRoutedEventArgs e )
        {
            // Delegates focusing to the search box's own SetFocus method.
            _searchBox.SetFocus();
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// The sender and mouse arguments are discarded; listeners receive a fresh RoutedEventArgs
        /// whose source is this control.
        /// </summary>
        private void TreeViewItemDoubleClick( object sender, MouseButtonEventArgs e )
        {
            // Send other controls the double clicked event
            var eventArgs = new RoutedEventArgs
            {
                RoutedEvent = TreeViewDoubleClickedEvent
            };
            RaiseEvent( eventArgs );
        }

        private void TreeViewKeyDown( object sender, KeyEventArgs e )
        {
            // Only the Delete key is translated. e.Handled is left unchanged, so the inner tree
            // still processes every key, Delete included.
            if ( e.Key == Key.Delete )
            {
                // Signal to other controls that the delete key was pressed on the tree
                var eventArgs = new RoutedEventArgs
                {
                    RoutedEvent = TreeViewDeleteKeyPressedEvent
                };
                RaiseEvent( eventArgs );
            }
        }

        #endregion
    }
}
