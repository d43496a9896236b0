#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

#endregion

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for ParameterGroupView.xaml
    /// </summary>
    public partial class ParameterGroupView : Grid, IDisposable, IContainerView
    {
        #region Fields

        /// <summary>   The parameter group view model. </summary>
        private readonly ParameterGroupViewModel _parameterGroupViewModel;
        /// <summary>   The presentation factory. </summary>
        private readonly WpfPresentationFactoryBase _presentationFactory;
        /// <summary>   Information describing the service. </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>   The user interaction. </summary>
        private readonly IUserInteraction _userInteraction;
        /// <summary>   True to local add remove. </summary>
        private bool _localAddRemove;
        /// <summary>   True if this object is disposed. </summary>
        private bool _isDisposed;
        /// <summary>   True to allow automatic size. </summary>
        private bool _allowAutoSize;

        #endregion

        #region Construction

        /// <summary>   Initializes a new instance of the ParameterGroupView class. </summary>
        public ParameterGroupView()
        {
            InitializeComponent();
        }

        /// <summary>   Initializes a new instance of the ParameterGroupView class. </summary>
        /// <param name="parameterGroupViewModel">  The parameter group view model. </param>
        /// <param name="presentationFactory">      The presentation factory. </param>
        /// <param name="serviceProvider">          Information describing the service. </param>
        /// <param name="userInteraction">          The user interaction. </param>
        /// <param name="allowAutoSize">            True to allow automatic size. </param>
        public ParameterGroupView(ParameterGroupViewModel parameterGroupViewModel, WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool allowAutoSize)
            : this()
        {
            // The view model is used without a null check, so this constructor requires a non-null
            // view model.
            _parameterGroupViewModel = parameterGroupViewModel;
            _presentationFactory = presentationFactory;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;
            _allowAutoSize = allowAutoSize;

            AllowDrop = true;

            ((IContainerViewModel)_parameterGroupViewModel).ChildAdded += AddVisualChild;
            ((IContainerViewModel)_parameterGroupViewModel).ChildRemoved += RemoveVisualChild;

            // Groups saved with a layout version below 1 are always auto-sized on first render,
            // whatever the caller passed.
            if (_parameterGroupViewModel.LayoutVersion < 1)
            {
                _allowAutoSize = true;
            }
        }
        /// <summary>   Releases the view model subscriptions, bindings and row elements. </summary>
        public void Dispose()
        {
            // Dispose can be called more than once; only the first call unsubscribes and disposes
            // the rows.
            if (_isDisposed) return;
            _isDisposed = true;
            ((IContainerViewModel)_parameterGroupViewModel).ChildAdded -= AddVisualChild;
            ((IContainerViewModel)_parameterGroupViewModel).ChildRemoved -= RemoveVisualChild;

            // Bindings are cleared before the rows are disposed, so no binding on this grid
            // updates while its rows' data contexts are being released.
            BindingOperations.ClearAllBindings(this);

            foreach (var element in _rowsGrid.Children.OfType<FrameworkElement>())
            {
                DisposeElement(element);
            }

            // Clearing the events drops every outside subscriber, so none of them is kept alive by
            // this view after disposal.
            VisualChildAdded = null;
            VisualChildRemoved = null;
        }
        #endregion

        #region Properties

        /// <summary>   Gets the child elements. </summary>
       
        public IEnumerable<FrameworkElement> ChildElements
        {
            // The cast throws if a child that is not a FrameworkElement is ever added to the rows
            // grid.
            get { return _rowsGrid.Children.Cast<FrameworkElement>(); }
        }

        /// <summary>   Gets the visual child added. </summary>
        public event Action<FrameworkElement> VisualChildAdded;

        /// <summary>   Gets the visual child removed. </summary>
        public event Action<FrameworkElement> VisualChildRemoved;
        #endregion

        #region Public Methods

        /// <summary>  Returns a <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> for use by the automation infrastructure.  </summary>
        /// <returns>A <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> object for this parameter group. </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ParameterGroupViewAutomationPeer(this);
        }

        #endregion

        #region Private Methods

/// <summary>   Creates row definition. </summary>
/// <param name="childComponent">   The child component. </param>
        private void CreateRowDefinition(FrameworkElement childComponent)
        {
            var clearBinding = childComponent as IParameterGroupRowView;
            if (clearBinding != null)
            {
                // The row is positioned by the grid, not by its own size and location bindings, so
                // those are removed before the fixed height and margin are applied.
                clearBinding.ClearSizeLocationBindings();
            }

            // The 26 height plus 2 top and 2 bottom margin gives a 30 unit row, which matches the
            // per-row figure in EnsureMinimumHeight.
            childComponent.Margin = new Thickness(1.0, 2.0, 1.0, 2.0);
            childComponent.Height = 26.0;
            var rowDefinition1 = new RowDefinition();
            rowDefinition1.Height = GridLength.Auto;
            _rowsGrid.RowDefinitions.Add(rowDefinition1);
        }

        /// <summary>   Removes the child described by removedElement. </summary>
        /// <param name="removedElement">   The removed element. </param>
        private void RemoveChild(FrameworkElement removedElement)
        {
            // Removing an element that is not a row, including null when no row matched, is
            // ignored.
            if (!_rowsGrid.Children.Contains(removedElement))
                return;
            // The flag suppresses re-entrant add or remove handlers while the grid and listeners
            // react to this removal.
            _localAddRemove = true;
            _rowsGrid.Children.Remove(removedElement);
            VisualChildRemoved?.Invoke(removedElement);
            DisposeElement(removedElement);
            _localAddRemove = false;
        }

        /// <summary>   Dispose element. </summary>
        /// <param name="element">  The element. </param>
        private void DisposeElement(FrameworkElement element)
        {
            WpfPresentationFactoryBase.DisposeDataContext(element);
            var disposable = element as IDisposable;
            disposable?.Dispose();
        }
        #endregion

        #region Command Handlers

        /// <summary>   Adds a visual child. </summary>
        /// <param name="controlDescriptor">    The control descriptor. </param>
        public void AddVisualChild(IControlDescriptor controlDescriptor)
        {
            // The insert position is the descriptor's index within the group, so the visual order
            // follows the model order.
            InsertVisualChild(controlDescriptor, ((Node)_parameterGroupViewModel.Descriptor).IndexOf((Node)controlDescriptor));
        }

        public void InsertVisualChild(IControlDescriptor controlDescriptor, int index)
        {
            // Adds raised while this view is itself changing the grid are ignored to avoid
            // inserting the same row twice.
            if (_localAddRemove)
                return;

            var childComponent = _presentationFactory.BuildFrameworkElement(controlDescriptor, _parameterGroupViewModel.ParameterDocumentUserRegistry, _parameterGroupViewModel.PollingGroupProvider, _serviceProvider, _userInteraction, false);

            // A row definition is added before the element is inserted, so the grid has a row for
            // every child.
            CreateRowDefinition(childComponent);
            _localAddRemove = true;
            // The rows of an existing group come in any order; the grid row, not the place in
            // the collection, puts each row where its descriptor stands.
            _rowsGrid.Children.Insert(Math.Min(Math.Max(index, 0), _rowsGrid.Children.Count), childComponent);
            VisualChildAdded?.Invoke(childComponent);
            _localAddRemove = false;
            // Every row is renumbered after an insert, because the new child shifts the grid row
            // of all the children that follow it.
            foreach (var row in ChildElements)
            {
                SetGridRowIndex(row);
            }

            InvalidateMeasure();
        }

        /// <summary>   Removes the visual child described by the control descriptor. </summary>
        /// <param name="controlDescriptor">    The control descriptor. </param>
        public void RemoveVisualChild(IControlDescriptor controlDescriptor)
        {
            if (_localAddRemove)
                return;

            FrameworkElement child = null;
            // Rows are matched by reference between their Tag and the descriptor; if nothing
            // matches, child stays null and RemoveChild ignores it.
            foreach (FrameworkElement element in _rowsGrid.Children)
            {
                if (element.Tag == controlDescriptor)
                {
                    child = element;
                    break;
                }
            }

            RemoveChild(child);
        }

        public void EnsureMinimumHeight(int rowCount)
        {
            // Each row needs 30 units, plus the grid margins and the title row height. For
            // example, 4 rows with no margins and a 20 high title give 4*30+20 = 140.
            var minHeight = rowCount * 30 + _rowsGrid.Margin.Top + _rowsGrid.Margin.Bottom + RowDefinitions[0].ActualHeight;//offset to account for title

            // The stored height only grows; a descriptor that is already tall enough, or a group
            // with no rows, is left unchanged.
            if (rowCount > 0 && Tag != null && Descriptor.Size.Height < minHeight)
            {
                Descriptor.Size = new SerializableSize(Descriptor.Size.Width, minHeight);
            }
        }
        #endregion

        #region Lifecycle

        /// <summary>   Executes the 'render' action. </summary>
        /// <param name="dc">   The Windows.Media.DrawingContext to process. </param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Auto-sizing runs once, on the first render, when the title row has an actual height;
            // the flag is then cleared.
            if (_allowAutoSize)
            {
                EnsureMinimumHeight(Descriptor.RowCount);
                _allowAutoSize = false;
            }
        }

        /// <summary>   When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement" /> derived class. </summary>
        /// <returns>  The actual size that is used after the element is arranged in layout.  </returns>
        /// <param name="arrangeSize">  The final area within the parent that this object should use to arrange itself and its children. </param>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return base.ArrangeOverride(arrangeSize);
        }

        #endregion

        #region Serialization

        /// <summary>   Sets the grid row index. </summary>
        /// <param name="row">  The row. </param>
        private void SetGridRowIndex(FrameworkElement row)
        {
            var node = (Node)row.Tag;
            // The grid row comes from the descriptor index, so the row's Tag must be a node of
            // this group.
            SetRow(row, ((Node)_parameterGroupViewModel.Descriptor).IndexOf(node));
        }

        #endregion

        /// <summary>   Gets information describing the descriptor. </summary>
        private ParameterGroupDescriptor Descriptor => (ParameterGroupDescriptor)Tag;
    }
}
