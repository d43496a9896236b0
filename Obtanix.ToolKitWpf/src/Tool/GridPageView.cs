/*
 * Hosts a page's control views in a Grid and keeps them in step with the IContainerViewModel taken
 * from the DataContext. On each DataContext change it disposes every control view, unsubscribes
 * from the old view model and subscribes AddVisualChild and RemoveVisualChild to the new one's
 * ChildAdded and ChildRemoved events. BuildElement builds each added descriptor: a
 * GridLayoutDescriptor goes through BuildGridLayout into a nested Grid of rows, columns, splitters
 * and controls, and anything else goes to the presentation factory. Either way the canvas size and
 * position bindings are cleared so the view fills its cell. A view counts as a control view when
 * its Tag holds a descriptor, and a removed view is disposed along with its nested views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The page of a quick tool: its control (a data grid, trend chart, table, event list or logic
    /// manager) fills the page; a grid layout of the page (a 3-D table beside its chart, with a
    /// splitter between) is shown as a grid of its rows and columns. The controls follow the page
    /// view model (IContainerViewModel) as they come and go.
    /// </summary>
    public class GridPageView : Grid, IContainerView
    {
        private readonly WpfPresentationFactoryBase _presentationFactory;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// The view model whose child events this view is subscribed to. It is null before a
        /// container DataContext arrives and after Detach, and while it is null InsertVisualChild
        /// adds nothing.
        /// </summary>
        private IContainerViewModel _containerViewModel;
        private bool _isDisposed;

        public GridPageView(WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            _presentationFactory = presentationFactory;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;
            AllowDrop = true;
            // Removed again in Dispose; each DataContext change rebuilds the subscription to the
            // page view model.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Raised after a control view has been put into Children, with that view.
        /// </summary>
        public event Action<FrameworkElement> VisualChildAdded;

        /// <summary>
        /// Raised after a control view has left Children and before it is disposed.
        /// </summary>
        public event Action<FrameworkElement> VisualChildRemoved;

        /// <summary>
        /// The views of the page's controls (the drop hint text is not one).
        /// </summary>
        public IEnumerable<FrameworkElement> ChildElements => Children.OfType<FrameworkElement>().Where(child => child.Tag is IControlDescriptor);

        public void AddVisualChild(IControlDescriptor descriptor)
        {
            // Appends at the end of Children, after any element that is not a control view.
            InsertVisualChild(descriptor, Children.Count);
        }

        public void InsertVisualChild(IControlDescriptor controlDescriptor, int index)
        {
            // A view model is needed to supply the registry and polling group provider. A
            // descriptor already shown (found by reference in a view's Tag) is not added a second
            // time.
            if (_containerViewModel == null || ChildElements.Any(child => child.Tag == controlDescriptor))
            {
                return;
            }
            var element = BuildElement(controlDescriptor, _containerViewModel);
            // The index is clamped to 0..Children.Count. For example, with 3 children, index -2
            // inserts at 0 and index 9 appends at position 3.
            Children.Insert(Math.Min(Math.Max(index, 0), Children.Count), element);
            VisualChildAdded?.Invoke(element);
        }

        public void RemoveVisualChild(IControlDescriptor descriptor)
        {
            var element = ChildElements.FirstOrDefault(child => child.Tag == descriptor);
            if (element == null)
            {
                return;
            }
            // The view leaves the tree and listeners are told before it is disposed, so handlers
            // get an element that is not yet disposed.
            Children.Remove(element);
            VisualChildRemoved?.Invoke(element);
            DisposeElement(element);
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            // The flag is set before teardown, so a call made while teardown is running returns at
            // once.
            _isDisposed = true;
            DataContextChanged -= OnDataContextChanged;
            // Unsubscribing first nulls the view model, so view model events can no longer add
            // views while the existing ones are removed.
            Detach();
            // ToList takes a snapshot, because removing from Children changes the sequence
            // ChildElements enumerates.
            foreach (var element in ChildElements.ToList())
            {
                Children.Remove(element);
                DisposeElement(element);
            }
            // Nulling the events drops this view's references to every handler.
            VisualChildAdded = null;
            VisualChildRemoved = null;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Old views are removed and disposed without raising VisualChildRemoved. Views for the
            // new view model come only from its later ChildAdded events.
            Detach();
            foreach (var element in ChildElements.ToList())
            {
                Children.Remove(element);
                DisposeElement(element);
            }
            // A DataContext that is not an IContainerViewModel leaves the page empty and
            // unsubscribed.
            _containerViewModel = e.NewValue as IContainerViewModel;
            if (_containerViewModel != null)
            {
                _containerViewModel.ChildAdded += AddVisualChild;
                _containerViewModel.ChildRemoved += RemoveVisualChild;
            }
        }

        private void Detach()
        {
            if (_containerViewModel != null)
            {
                _containerViewModel.ChildAdded -= AddVisualChild;
                _containerViewModel.ChildRemoved -= RemoveVisualChild;
                _containerViewModel = null;
            }
        }

        /// <summary>
        /// The view of a control of the page, stretched over its cell: the size and place the
        /// factory bound from the descriptor are for canvas pages.
        /// </summary>
        private FrameworkElement BuildElement(IControlDescriptor controlDescriptor, IContainerViewModel containerViewModel)
        {
            FrameworkElement element = controlDescriptor is GridLayoutDescriptor gridLayout
                ? BuildGridLayout(gridLayout, containerViewModel)
                : _presentationFactory.BuildFrameworkElement(controlDescriptor, containerViewModel.ParameterDocumentUserRegistry,
                    containerViewModel.PollingGroupProvider, _serviceProvider, _userInteraction, false);
            // Clearing the factory's size and canvas bindings, then setting Width and Height to
            // NaN (auto) with stretch alignment, lets the Grid cell size the view.
            BindingOperations.ClearBinding(element, WidthProperty);
            BindingOperations.ClearBinding(element, HeightProperty);
            BindingOperations.ClearBinding(element, Canvas.LeftProperty);
            BindingOperations.ClearBinding(element, Canvas.TopProperty);
            element.Width = double.NaN;
            element.Height = double.NaN;
            element.HorizontalAlignment = HorizontalAlignment.Stretch;
            element.VerticalAlignment = VerticalAlignment.Stretch;
            return element;
        }

        private FrameworkElement BuildGridLayout(GridLayoutDescriptor gridLayout, IContainerViewModel containerViewModel)
        {
            // The layout descriptor in the Tag lets ChildElements count the nested Grid as a
            // control view and lets DisposeElement recognise it.
            var grid = new Grid { Tag = gridLayout };
            foreach (var row in gridLayout.Rows)
            {
                // Sizes go through ToGridLength, so a row or column without a size gets one star.
                grid.RowDefinitions.Add(new RowDefinition { Height = ToGridLength(row.Height) });
            }
            foreach (var column in gridLayout.Columns)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = ToGridLength(column.Width) });
            }
            // Only children that supply layout properties are placed. Of those, splitters and
            // control descriptors get views, and any other kind is skipped.
            foreach (var child in gridLayout.Children.OfType<ILayoutPropertyProvider>())
            {
                FrameworkElement element;
                if (child is GridSplitterDescriptor splitter)
                {
                    // A splitter whose width is NaN is a bar between rows and resizes rows; any
                    // other width makes it a bar between columns. For example, a size of (NaN, 5)
                    // gives a row splitter 5 high that stretches across. PreviousAndNext resizes
                    // the tracks on both sides of the splitter's own.
                    element = new GridSplitter
                    {
                        Tag = splitter,
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        ResizeDirection = double.IsNaN(splitter.Size.Width) ? GridResizeDirection.Rows : GridResizeDirection.Columns,
                        Width = double.IsNaN(splitter.Size.Width) ? double.NaN : splitter.Size.Width,
                        Height = double.IsNaN(splitter.Size.Height) ? double.NaN : splitter.Size.Height,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };
                }
                else if (child is IControlDescriptor controlDescriptor)
                {
                    // Controls inside a layout go back through BuildElement, so a nested grid
                    // layout is built recursively and each control fills its cell.
                    element = BuildElement(controlDescriptor, containerViewModel);
                }
                else
                {
                    continue;
                }
                // Without layout properties the element keeps the Grid defaults: row 0, column 0,
                // span 1.
                var layoutProperties = GridLayoutDescriptor.GetLayoutProperties(child);
                if (layoutProperties != null)
                {
                    SetRow(element, layoutProperties.Row);
                    SetColumn(element, layoutProperties.Column);
                    // Spans below 1, such as an unset 0, are raised to 1, since a Grid span must
                    // be at least 1.
                    SetRowSpan(element, Math.Max(1, layoutProperties.RowSpan));
                    SetColumnSpan(element, Math.Max(1, layoutProperties.ColumnSpan));
                }
                grid.Children.Add(element);
            }
            return grid;
        }

        private static GridLength ToGridLength(GridCellSize size)
        {
            // A null size gives one star, an equal share of the space left over. Absolute maps to
            // pixels and Proportional to stars, so Proportional 2 takes twice the space of a
            // 1-star track. Any other unit gives Auto, sized to content, and ignores Value.
            if (size == null)
            {
                return new GridLength(1, GridUnitType.Star);
            }
            switch (size.Unit)
            {
                case GridCellSize.GridLengthUnit.Absolute:
                    return new GridLength(size.Value, GridUnitType.Pixel);
                case GridCellSize.GridLengthUnit.Proportional:
                    return new GridLength(size.Value, GridUnitType.Star);
                default:
                    return GridLength.Auto;
            }
        }

        private static void DisposeElement(FrameworkElement element)
        {
            // For a layout grid, each nested view is disposed first, depth first, before the grid
            // itself. The nested views are left in the grid's Children.
            if (element is Grid layoutGrid && layoutGrid.Tag is GridLayoutDescriptor)
            {
                foreach (var child in layoutGrid.Children.OfType<FrameworkElement>().ToList())
                {
                    DisposeElement(child);
                }
            }
            // The element's data context is handed to the factory's DisposeDataContext, then the
            // element itself is disposed if it is IDisposable.
            WpfPresentationFactoryBase.DisposeDataContext(element);
            (element as IDisposable)?.Dispose();
        }
    }
}
