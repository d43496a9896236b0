/*
 * Completes a designer drag-and-drop by applying the dragged descriptors to the drop target and
 * logging each change as an operation on a designer. The constructors capture the drag source
 * (parent node and designer, which are null for newly created items) and the dragged nodes or
 * rows. One DropFinished places controls on a free-form parent at a point; the other inserts rows
 * into a parameter group at an index. Both begin aggregating change operations on one or two
 * designers, then add, remove or reorder children while logging, and finally end the same
 * aggregation. Holding Ctrl when the drop finishes turns a move into a copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    public class DropFinisher
    {
        private readonly IToolGraphNode _dragParent;
        private readonly IContainerDesigner _dragParentDesigner;
        private readonly IControlDescriptor[] _draggedNodes;
        /// <summary>
        /// These are the rows to place into a parameter group. They come from the second
        /// constructor or, if that was not used, from the drag data on the first row drop.
        /// </summary>
        private IToolGraphNode[] _draggedRows;

        public DropFinisher(IToolGraphNode dragParent, IContainerDesigner dragParentDesigner, IControlDescriptor[] draggedNodes)
        {
            _dragParent = dragParent;
            _dragParentDesigner = dragParentDesigner;
            _draggedNodes = draggedNodes;
        }

        public DropFinisher(IToolGraphNode dragParent, IContainerDesigner dragParentDesigner, IControlDescriptor[] draggedNodes, IControlDescriptor[] draggedRows)
        {
            _dragParent = dragParent;
            _dragParentDesigner = dragParentDesigner;
            _draggedNodes = draggedNodes;
            _draggedRows = draggedRows;
        }


        public void DropFinished(IToolGraphNode dropParent, IContainerDesigner dropParentDesigner, Point dropPoint, DragData dragData, List<IControlDescriptor> droppedDescriptors)
        {
            // Aggregation begins before any child changes so that every operation logged below
            // falls into the same step.
            NotifyGraphToAggregateChanges(dropParent, dropParentDesigner, dragData.IsMultipleDragged);

            var nodesInDrop = new List<IControlDescriptor>();
            foreach (IControlDescriptor node in _draggedNodes)
            {
                IControlDescriptor copiedNode = dragData.GetDescriptorCopy(node);
                // The drag data's copy supplies an offset that is added to the drop point. For
                // example, drop point (100, 50) and Location (10, 20) give (110, 70).
                Point nodeDropPoint = new Point(dropPoint.X + copiedNode.Location.X, dropPoint.Y + copiedNode.Location.Y);

                if (_dragParent == null)// Adding a new item and not moving from another parent
                {
                    droppedDescriptors.Add(node);
                    node.Location = new SerializablePoint(nodeDropPoint.X, nodeDropPoint.Y);
                    // The operation is logged before the child is inserted at index 0, the front
                    // of the child list.
                    dropParentDesigner.AddChangeOperation(new AddOperation(dropParent, node, 0));
                    dropParent.InsertChild(node, 0);
                    nodesInDrop.Add(node);
                }
                else if (IsControlKeyPressed)// Copy item to new parent
                {
                    // Ctrl leaves the source as it is and places the copy taken from the drag data
                    // instead of the dragged node.
                    droppedDescriptors.Add(copiedNode);
                    copiedNode.Location = new SerializablePoint(nodeDropPoint.X, nodeDropPoint.Y);
                    dropParentDesigner.AddChangeOperation(new AddOperation(dropParent, copiedNode, 0));
                    dropParent.InsertChild(copiedNode, 0);
                    nodesInDrop.Add(copiedNode);
                }
                else if (dropParent != _dragParent) // Move item to new parent
                {
                    if (_dragParent is ParameterGroupDescriptor)
                    {
                        // Dragging out of a parameter group wraps the rows in a new group at the
                        // drop point. That method ends the aggregation itself, so this returns at
                        // once and skips any remaining dragged nodes.
                        AddParameterGroupAndMoveRows(dropParent, dropParentDesigner, nodeDropPoint, dragData, droppedDescriptors);
                        return;
                    }
                    droppedDescriptors.Add(node);
                    // The removal is logged on the source designer with the node's current index
                    // in its old parent.
                    _dragParentDesigner.AddChangeOperation(new RemoveOperation(_dragParent, node, _dragParent.IndexOf(node)));
                    dropParentDesigner.AddChangeOperation(new AddOperation(dropParent, node, 0));
                    dropParent.InsertChild(node, 0);
                    node.Location = new SerializablePoint(nodeDropPoint.X, nodeDropPoint.Y);
                    nodesInDrop.Add(node);
                }
                else // Item is already within the desired parent
                {
                    // When the parent is the same, only the position changes and no operation is
                    // logged.
                    droppedDescriptors.Add(node);
                    node.Location = new SerializablePoint(nodeDropPoint.X, nodeDropPoint.Y);
                }
            }
            NotifyGraphToStopAggregatingChanges(dropParentDesigner, nodesInDrop.ToArray());
        }

        public void DropFinished(ParameterGroupDescriptor dropParameterGroup, ParameterGroupDesigner dropParentDesigner, int dropIndex, DragData dragData, List<IControlDescriptor> droppedDescriptors)
        {
            // Without rows from the constructor, the rows become deep copies of the children of
            // each parameter group in the drag data. Every control descriptor there is cast to
            // ParameterGroupDescriptor.
            if (_draggedRows == null)
                SetDraggedRows(dragData);

            NotifyGraphToAggregateChanges(dropParameterGroup, dropParentDesigner, dragData.IsMultipleDragged);

            foreach (IToolGraphNode row in _draggedRows)
            {
                var parameter = (IControlDescriptor)row;
                if (_dragParent is null)
                {
                    droppedDescriptors.Add(parameter);
                    dropParentDesigner.AddChangeOperation(new AddOperation(dropParameterGroup, row, dropIndex));
                    dropParameterGroup.InsertChild(row, dropIndex);
                }
                else if (IsControlKeyPressed)
                {
                    // Ctrl inserts a deep copy and leaves the source row in place.
                    IControlDescriptor copiedParameter = row.DeepCopy<IControlDescriptor>();
                    droppedDescriptors.Add(copiedParameter);
                    dropParentDesigner.AddChangeOperation(new AddOperation(dropParameterGroup, copiedParameter, dropIndex));
                    dropParameterGroup.InsertChild(copiedParameter, dropIndex);
                }
                else if (dropParameterGroup != _dragParent)
                {
                    droppedDescriptors.Add(parameter);
                    // A row from another group is removed from its old parent before being
                    // inserted here, and each step is logged on its own designer.
                    _dragParentDesigner.AddChangeOperation(new RemoveOperation(_dragParent, row, _dragParent.IndexOf(row)));
                    _dragParent.RemoveChild(row);

                    dropParentDesigner.AddChangeOperation(new AddOperation(dropParameterGroup, row, dropIndex));
                    dropParameterGroup.InsertChild(row, dropIndex);
                }
                else
                {
                    droppedDescriptors.Add(parameter);
                    // When several rows are reordered downward within the same group, the target
                    // index is shifted by the rows not yet placed. For example, with three rows
                    // dropped at index 5, the first row at index 1 and an empty list at the start,
                    // one entry exists after the add, so newIndex = 5 + 3 - 1 = 7.
                    double newIndex = dropIndex;
                    if (_draggedRows.Count() > 1 && dropIndex > dropParameterGroup.IndexOf(row))
                    {
                        newIndex += _draggedRows.Count() - droppedDescriptors.Count;
                    }
                    dropParentDesigner.AddChangeOperation(new ZOrderOperation(dropParameterGroup, row, dropParameterGroup.IndexOf(row), (int)newIndex));
                    dropParameterGroup.MoveChild(row, (int)newIndex);
                }
                // Consecutive rows go to consecutive indices, which keeps their dragged order.
                dropIndex += 1;
            }
            // The group designer's height is adjusted after all rows are in and before the
            // aggregation ends.
            dropParentDesigner.EnsureMinimumHeight();
            NotifyGraphToStopAggregatingChanges(dropParentDesigner);
        }

        private void AddParameterGroupAndMoveRows(IToolGraphNode dropParent, IContainerDesigner dropParentDesigner, Point dropPoint, DragData dragData, List<IControlDescriptor> droppedDescriptors)
        {
            // The new group takes the drop point as its Location. Each dragged row is removed from
            // the source group and appended at the new group's end, so rows keep their order.
            ParameterGroupDescriptor parameterGroup = new ParameterGroupDescriptor();
            droppedDescriptors.Add(parameterGroup);
            parameterGroup.Location = new SerializablePoint(dropPoint.X, dropPoint.Y);
            dropParentDesigner.AddChangeOperation(new AddOperation(dropParent, parameterGroup, 0));
            dropParent.AddChild(parameterGroup);

            foreach (IToolGraphNode row in _draggedRows)
            {
                _dragParentDesigner.AddChangeOperation(new RemoveOperation(_dragParent, row, _dragParent.IndexOf(row)));
                _dragParent.RemoveChild(row);

                dropParentDesigner.AddChangeOperation(new AddOperation(parameterGroup, row, parameterGroup.Children.Count()));
                parameterGroup.InsertChild(row, parameterGroup.Children.Count());
            }

            // Passing the new group routes the end of aggregation through that group's designer.
            NotifyGraphToStopAggregatingChanges(dropParentDesigner, new[] { parameterGroup });
        }

        private void SetDraggedRows(DragData dragData)
        {
            var draggedRows = new List<IToolGraphNode>();

            foreach (ParameterGroupDescriptor parameterGroup in dragData.ControlDescriptors)
            {
                draggedRows.AddRange(parameterGroup.Children.Select((IToolGraphNode row) => row.DeepCopy<IControlDescriptor>()));
            }
            _draggedRows = draggedRows.ToArray();
        }

        private void NotifyGraphToAggregateChanges(IToolGraphNode dropParent, IContainerDesigner dropParentDesigner, bool multipleOperations)
        {
            // The step description is plural when several items were dragged, for example "Add
            // components".
            if (_dragParent is null)
                dropParentDesigner.BeginAggregatingChangeOperations($"Add component{(multipleOperations ? "s" : "")}");
            else
            {
                // A move within one parent or one designer tree forms a single step on the drop
                // designer. Across trees, the source begins a removal step and the target an
                // addition step.
                if (_dragParent == dropParent || HasCommonDesignerParent(_dragParentDesigner, dropParentDesigner))
                {
                    dropParentDesigner.BeginAggregatingChangeOperations($"Move component{(multipleOperations ? "s" : "")}");
                }
                else
                {
                    _dragParentDesigner.BeginAggregatingChangeOperations($"Remove component{(multipleOperations ? "s" : "")}");
                    dropParentDesigner.BeginAggregatingChangeOperations($"Add component{(multipleOperations ? "s" : "")}");
                }
            }
        }

        private bool HasCommonDesignerParent(IContainerDesigner designer1, IContainerDesigner designer2)
        {
            // Each ParentDesigner chain is walked to its top and the two roots are compared by
            // reference, so any two designers in the same tree count as sharing a parent.
            var designer1Root = designer1;
            while (designer1Root.ParentDesigner != null)
            {
                designer1Root = designer1Root.ParentDesigner;
            }

            var designer2Root = designer2;
            while (designer2Root.ParentDesigner != null)
            {
                designer2Root = designer2Root.ParentDesigner;
            }

            return designer1Root == designer2Root;
        }

        private void NotifyGraphToStopAggregatingChanges(IContainerDesigner dropParentDesigner)
        {
            // New-item drags have no source designer, and the source only began its own step
            // when the roots differ.
            if (!(_dragParentDesigner is null) && !HasCommonDesignerParent(_dragParentDesigner, dropParentDesigner))
                _dragParentDesigner.EndAggregatingChangeOperations();
            dropParentDesigner.EndAggregatingChangeOperations();
        }

        private void NotifyGraphToStopAggregatingChanges(IContainerDesigner dropParentDesigner, IControlDescriptor[] addedNodes)
        {
            // Ending is deferred only when the drop added exactly one parameter group; any other
            // drop ends at once.
            if (addedNodes.Length == 0 || addedNodes.Length > 1 || !(addedNodes[0] is ParameterGroupDescriptor))
            {
                NotifyGraphToStopAggregatingChanges(dropParentDesigner);
                return;
            }

            // The source's step (when it began one) and the group's step end inside this callback,
            // once GetDesignerFor supplies the group's designer. That designer ends its
            // aggregation only after its minimum height is set.
            dropParentDesigner.GetDesignerFor(addedNodes[0], designer =>
            {
                if (!(_dragParentDesigner is null) && !HasCommonDesignerParent(_dragParentDesigner, dropParentDesigner))
                {
                    _dragParentDesigner?.EndAggregatingChangeOperations();
                }
                ((ParameterGroupDesigner)designer).EndAggregatingChangeOperationsAfterMinHeightSet();
            });
        }

        /// <summary>
        /// The Ctrl state is read live from the keyboard when the drop finishes, not taken from the
        /// drag event's key states.
        /// </summary>
        private bool IsControlKeyPressed => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
    }
}
