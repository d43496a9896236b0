using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    /// <summary>
    /// Designer of a parameter group: its rows are designed like the controls of any container, but
    /// rows dropped on it are placed at the row under the pointer (a drop line shows where), rows
    /// dragged out of it leave as a new parameter group, and the group grows to fit its rows.
    /// </summary>
    public class ParameterGroupDesigner : ContainerDesigner, IDropTarget, IDragSource
    {
        private readonly ParameterGroupView _view;
        private readonly SelectionService _selectionService;
        private readonly AdornerLayer _adornerLayer;
        private ParameterGroupDropPreviewAdorner _dropPreviewAdorner;
        private HighlightAdorner _highlightAdorner;
        private DragData _dragData;

        public ParameterGroupDesigner(ParameterGroupView view, SelectionService selectionService, ContainerDesigner parentDesigner, Stack<IToolGraphNode> parentStack,
            WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(view, (IContainerViewModel)view.DataContext, selectionService, parentDesigner, parentStack, presentationFactory, serviceProvider, userInteraction)
        {
            _view = view;
            _selectionService = selectionService;
            _adornerLayer = AdornerLayer.GetAdornerLayer(view);
            LoadContainerNode((IToolGraphNode)view.Tag, parentStack);
        }

        private ParameterGroupDescriptor ParameterGroup => (ParameterGroupDescriptor)GraphNode;

        public override void Dispose()
        {
            RemoveDropPreviewAdorner();
            RemoveHighlightAdorner();
            base.Dispose();
        }

        /// <summary>
        /// The group grows to the height its rows need (it never shrinks).
        /// </summary>
        public void EnsureMinimumHeight()
        {
            _view.EnsureMinimumHeight(ParameterGroup.RowCount);
        }

        /// <summary>
        /// Closes the undo step of the drop that made this group, with its height set to fit the
        /// rows moved into it, so undoing the drop takes the size change back too.
        /// </summary>
        public void EndAggregatingChangeOperationsAfterMinHeightSet()
        {
            EnsureMinimumHeight();
            EndAggregatingChangeOperations();
        }

        protected override bool CanParent(IControlDescriptor[] descriptors)
        {
            return descriptors.All(descriptor => descriptor is ParameterGroupDescriptor group &&
                                                 group.Children.All(row => ParameterGroup.CanParent(row)));
        }

        #region IDropTarget

        /// <summary>
        /// Parameter groups (from the parameter tree or dragged from another group) give their rows
        /// to this group.
        /// </summary>
        public new bool AllowDrop(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(DragData.DragDataFormat))
            {
                return false;
            }
            var controlDescriptors = ((DragData)dataObject.GetData(DragData.DragDataFormat)).ControlDescriptors;
            return controlDescriptors.Length > 0 && CanParent(controlDescriptors);
        }

        public new void CreateDropPreviewAdorner(DragEventArgs e)
        {
            if (_dropPreviewAdorner != null || _adornerLayer == null || !AllowDrop(e.Data))
            {
                return;
            }
            _dropPreviewAdorner = new ParameterGroupDropPreviewAdorner(_view);
            _adornerLayer.Add(_dropPreviewAdorner);
            _dropPreviewAdorner.UpdateDropPoint(e);
        }

        public new void CreateHighlightAdorner(DragEventArgs e)
        {
            if (_highlightAdorner != null || _adornerLayer == null || !AllowDrop(e.Data))
            {
                return;
            }
            _highlightAdorner = new HighlightAdorner(_view);
            _adornerLayer.Add(_highlightAdorner);
        }

        public new void OnDragOver(object sender, DragEventArgs e)
        {
            _dropPreviewAdorner?.UpdateDropPoint(e);
        }

        public new void Drop(DragEventArgs e)
        {
            if (AllowDrop(e.Data) && _dropPreviewAdorner != null)
            {
                var dragData = (DragData)e.Data.GetData(DragData.DragDataFormat);
                var droppedDescriptors = new List<IControlDescriptor>();
                _selectionService.ClearSelection();
                dragData.SignalDropped?.Invoke(GraphNode);
                dragData.DropFinisher.DropFinished(ParameterGroup, this, Math.Max(0, _dropPreviewAdorner.DropIndex), dragData, droppedDescriptors);
            }
            RemoveDropPreviewAdorner();
            RemoveHighlightAdorner();
        }

        public new void RemoveDropPreviewAdorner()
        {
            if (_dropPreviewAdorner != null)
            {
                _adornerLayer.Remove(_dropPreviewAdorner);
                _dropPreviewAdorner = null;
            }
        }

        public new void RemoveHighlightAdorner()
        {
            if (_highlightAdorner != null)
            {
                _adornerLayer.Remove(_highlightAdorner);
                _highlightAdorner = null;
            }
        }

        #endregion

        #region IDragSource

        /// <summary>
        /// The selected rows are dragged as one new parameter group holding copies of them; where
        /// they are dropped the drop finisher moves (or with Ctrl copies) the rows themselves.
        /// </summary>
        public new IDataObject GetDraggableObject(Point dragStartPoint, FrameworkElement elementDragged)
        {
            var rows = _selectionService.CurrentSelectedControlDescriptors
                .Where(descriptor => ParameterGroup.Children.Contains((Node)descriptor)).ToArray();
            var draggedGroup = new ParameterGroupDescriptor(false)
            {
                Location = ParameterGroup.Location,
                Size = ParameterGroup.Size
            };
            foreach (var row in rows)
            {
                draggedGroup.AddChild(row.DeepCopy<IToolGraphNode>());
            }
            _dragData = new DragData(new IControlDescriptor[] { draggedGroup }, null, rows, GraphNode, this, DragEnded, rows.Length > 1, draggedGroup);
            return new DataObject(DragData.DragDataFormat, _dragData);
        }

        public new void DragFailed(IDataObject draggedDataObject)
        {
            _dragData = null;
        }

        private void DragEnded(IToolGraphNode dropParent)
        {
            _dragData = null;
        }

        #endregion
    }
}
