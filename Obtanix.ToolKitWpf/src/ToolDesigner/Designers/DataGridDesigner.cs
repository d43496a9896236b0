namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;

    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.ToolKitWpf.Tool;
    using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
    using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
    using Obtanix.ToolKitWpf.ToolDesigner.ParameterTree;

    /// <summary>
    /// Resizable designer for data grids
    /// </summary>
    public class DataGridDesigner : Designer, IDropTarget
    {
        #region Member Variables

        /// <summary>
        /// The data grid view this designer is wrapping
        /// </summary>
        private readonly DataGridView _element;

        /// <summary>
        /// The tag descriptor
        /// </summary>
        private readonly DataGridDescriptor _dataGridDescriptor;

        /// <summary>
        /// The container drop adapter
        /// </summary>
        private ContainerDropTargetAdapter _dropTargetAdapter;

        /// <summary>
        /// The highlight adorner
        /// </summary>
        private HighlightAdorner _highlightAdorner;

        /// <summary>
        /// The adorner layer the highlight adorner sits in.
        /// </summary>
        private AdornerLayer _adornerLayer;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridDesigner"/> class
        /// </summary>
        /// <param name="element">Element to wrap</param>
        /// <param name="selectionService">Selection service</param>
        /// <param name="parentDesigner">The parent designer</param>
        /// <param name="parentStack">The designer stack</param>
        /// <param name="dragSource">The IDragSource of this designer</param>
        /// <param name="serviceProvider">The serviceProvider to get dependent services</param>
        public DataGridDesigner(DataGridView element, SelectionService selectionService, ContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack, IDragSource dragSource, IServiceProvider serviceProvider)
            : base(element, selectionService, parentDesigner, parentStack, dragSource, serviceProvider, SelectionAdorner.ResizeDirection.All)
        {
            _element = element;
            // The element's Tag must already hold a DataGridDescriptor; any other type throws here
            // during construction.
            _dataGridDescriptor = (DataGridDescriptor)element.Tag;
            _dropTargetAdapter = new ContainerDropTargetAdapter(DragDropAdorner, this);
            // Captured once, so the highlight is added to and removed from the same layer. If the
            // element is not yet in a visual tree with an adorner decorator, GetAdornerLayer
            // returns null here and the layer is looked up again when the highlight is created.
            _adornerLayer = AdornerLayer.GetAdornerLayer(_element);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs appication-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // The base class is disposed before the drop adapter is released.
            base.Dispose();

            if (_dropTargetAdapter != null)
            {
                _dropTargetAdapter.Dispose();
                // Cleared so a repeated Dispose skips the adapter instead of disposing it twice.
                _dropTargetAdapter = null;
            }
        }
        #endregion

        #region IDropTarget Members

        /// <summary>
        /// Determines whether or not the dragged data or if this drop target allows dropping.
        /// </summary>
        /// <param name="dataObject">The dragged data.</param>
        /// <returns>
        /// Whether this target allows dropping
        /// </returns>
        public bool AllowDrop(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent("DragDataFormat"))
            {
                return false;
            }

            // The payload is assumed to be DragData whenever this format is present; any other
            // type under that key throws on the cast.
            var dragData = (DragData)dataObject.GetData("DragDataFormat");
            var parameterDescriptors = dragData.ParameterDescriptors;

            // A drag with no descriptor provider, or with no parameters, is refused, since Drop
            // needs the provider to build each row.
            if (dragData.DescriptorProvider == null || parameterDescriptors.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the drop preview adorner; the data grid has none.
        /// </summary>
        /// <param name="e">The DragEventArgs data.</param>
        public void CreateDropPreviewAdorner(DragEventArgs e)
        {
        }

        /// <summary>
        /// Adds a row to the data grid for each dropped parameter.
        /// </summary>
        /// <param name="e">The DragEventArgs data.</param>
        public void Drop(DragEventArgs e)
        {
            // Re-checks the payload because Drop can be reached without a prior successful
            // AllowDrop; a rejected payload adds no rows.
            if (AllowDrop(e.Data))
            {
                var dragData = (DragData)e.Data.GetData("DragDataFormat");

                // Notifies the drag source with this designer's graph node before any rows are
                // added.
                if (dragData.SignalDropped != null)
                {
                    dragData.SignalDropped(GraphNode);
                }

                // Adds one row per dropped parameter, in the order the dictionary yields them.
                // Dropping the same parameter twice adds a second row; nothing here removes
                // duplicates.
                foreach (var parameterDescriptor in dragData.ParameterDescriptors)
                {
                    var newDescriptor = DataGridRowDescriptorFactory.BuildDataGridRowDescriptor(
                                    parameterDescriptor.Key,
                                    (ParameterDescriptor)parameterDescriptor.Value,
                                    dragData.DescriptorProvider,
                                    WpfApplicationProperties.Singleton.DefaultParameterIdentifier(parameterDescriptor.Key).ToString(),
                                    (dscr) => ArrayNode.GetDefaultNumberFormat(dscr),
                                    WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration);

                    // The child is added to the descriptor taken from the element's Tag, not to
                    // the view directly.
                    _dataGridDescriptor.AddChild(newDescriptor);
                }
            }

            // Runs whether or not the drop was accepted, so the outline never outlives a finished
            // drag, even when the drop is rejected.
            RemoveHighlightAdorner();
        }

        /// <summary>
        /// Override the OnDragOver so it matches the IDropTarget interface
        /// </summary>
        /// <param name="sender">The object that the event is coming from</param>
        /// <param name="e">Event data</param>
        public void OnDragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Removes the drop preview adorner.
        /// </summary>
        public void RemoveDropPreviewAdorner()
        {
            // DataGrid does not have any drop preview
        }

        /// <summary>
        /// Create hightlight adorner around the element designer to indentify the desinger target
        /// </summary>
        /// <param name="e">The DragEventArgs data</param>
        public void CreateHighlightAdorner(DragEventArgs e)
        {
            // Repeated drag-enter calls must not stack a second outline; only one adorner is
            // tracked, and a second one could never be removed.
            if (_highlightAdorner != null)
            {
                return;
            }

            // Only a drag that could actually be dropped gets an outline, so the highlight matches
            // what Drop will accept.
            if (!AllowDrop(e.Data))
            {
                return;
            }

            if (_adornerLayer == null)
            {
                _adornerLayer = AdornerLayer.GetAdornerLayer(_element);
                if (_adornerLayer == null)
                {
                    return;
                }
            }

            _highlightAdorner = new HighlightAdorner(_element);
            _adornerLayer.Add(_highlightAdorner);
        }

        /// <summary>
        /// Removed hightlight adorner from the designer
        /// </summary>
        public void RemoveHighlightAdorner()
        {
            if (_highlightAdorner != null)
            {
                _adornerLayer.Remove(_highlightAdorner);
                // Cleared so the next drag can create a fresh adorner, and so a second call does
                // nothing.
                _highlightAdorner = null;
            }
        }

        #endregion
    }
}
