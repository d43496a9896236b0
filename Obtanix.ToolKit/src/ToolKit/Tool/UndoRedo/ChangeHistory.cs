/*
 * Keeps the undo and redo stacks for one edit history and raises events whenever either stack
 * changes. AddChangeOperation records new operations and clears the redo stack. Rapid edits to the
 * same property, arriving within 100 ms of each other, are merged into one AggregateOperation.
 * Undo, Redo, UndoTo and RedoTo move operations between the stacks. While they run, the state
 * field makes AddChangeOperation ignore the operations their own changes report back. Failures are
 * rethrown as UndoRedoException after the events have been raised and the state reset.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class ChangeHistory
    {
        /// <summary>
        /// Anything other than Ready means an undo or redo is running, and AddChangeOperation then
        /// records nothing.
        /// </summary>
        private enum State
        {
            Ready,
            Undo,
            Redo
        }
        private readonly Stack<IChangeOperation> _undoHistory = new Stack<IChangeOperation>();
        private readonly Stack<IChangeOperation> _redoHistory = new Stack<IChangeOperation>();

        /// <summary>
        /// Edits this close together count as one continuous change. For example, edits to Width 40
        /// ms apart merge, while one made 150 ms later starts a new entry.
        /// </summary>
        private const int MaxAggregationTimeMilliseconds = 100;
        private State _currentState;
        /// <summary>
        /// The aggregate currently on top of the undo stack, or null when the top entry is not
        /// being extended; it is reset whenever a non-aggregated operation is pushed.
        /// </summary>
        private AggregateOperation _aggregateOperation;
        private DateTime _lastAddedOperationTime = DateTime.MinValue;

        public event Action UndoHistoryChanged;
        public event Action RedoHistoryChanged;
        
        private void AggregateEditOperation(IChangeOperation operation)
        {
            if (_aggregateOperation == null)
            {
                // The first matching edit is already on the stack on its own, so it is popped and
                // wrapped together with the new edit. For example, two Width edits become one
                // entry named "Change Width".
                IChangeOperation matchOperation = _undoHistory.Pop();
                _aggregateOperation = new AggregateOperation("Change " + ((INonGenericEditOperation)operation).PropertyName);
                _aggregateOperation.Aggregate(matchOperation);
                _undoHistory.Push(_aggregateOperation);
                UndoHistoryChanged?.Invoke();
            }

            // Later matching edits are appended to the existing aggregate, which stays on top of
            // the stack.
            _aggregateOperation.Aggregate(operation);
        }

        /// <summary>
        /// Return true if the given operation can be aggregated with the preceding edit operation.
        /// False otherwise.
        /// </summary>
        private bool ShouldAggregate(IChangeOperation changeOperation)
        {
            // If more time than allowed has passed since the last edit operation, don't aggregate
            if (DateTime.Now.Subtract(_lastAddedOperationTime).TotalMilliseconds > MaxAggregationTimeMilliseconds)
            {
                return false;
            }

            // If the new operation isn't an edit operation, don't aggregate
            if (!(changeOperation is INonGenericEditOperation))
            {
                return false;
            }

            // If the top operation on the undo stack isn't an edit operation, don't aggregate
            if (_aggregateOperation == null)
            {
                if (!(_undoHistory.Peek() is INonGenericEditOperation matchOperation))
                {
                    return false;
                }

                return matchOperation.PropertyName == ((INonGenericEditOperation)changeOperation).PropertyName;
            }

            // While an aggregate is open, the new edit is compared with the newest edit inside it
            // rather than with the stack top.
            return ((INonGenericEditOperation)_aggregateOperation.LastOperation).PropertyName == ((INonGenericEditOperation)changeOperation).PropertyName;
        }

        public void Undo()
        {
            // The pop happens before the try, so if the operation's Undo throws, the operation is
            // not pushed onto the redo stack.
            IChangeOperation operation = _undoHistory.Pop();
            try
            {
                _currentState = State.Undo;
                operation.Undo();
                _redoHistory.Push(operation);
            }
            catch (Exception exception)
            {
                ThrowUndoRedoException(exception, operation);
            }
            finally
            {
                // The finally block raises both events and returns to Ready even when Undo failed,
                // so listeners and later recording stay in step.
                UndoHistoryChanged?.Invoke();
                RedoHistoryChanged?.Invoke();
                _currentState = State.Ready;
            }
        }

        public void UndoTo(IChangeOperation changeOperation)
        {
            IChangeOperation operation = null;
            try
            {
                // Undoes every operation above the target. The final Undo call then undoes the
                // target itself, so the target ends on top of the redo stack.
                while (_undoHistory.Peek() != changeOperation)
                {
                    operation = _undoHistory.Pop();
                    _currentState = State.Undo;
                    operation.Undo();
                    _redoHistory.Push(operation);
                }
            }
            catch (Exception exception)
            {
                // HandleException raises the events and resets the state, because a failure here
                // skips the Undo call that would otherwise do it.
                HandleException(exception, operation);
            }

            Undo();
        }

        public void Redo()
        {
            // As in Undo, a failed operation is left off both stacks.
            IChangeOperation operation = _redoHistory.Pop();
            try
            {
                _currentState = State.Redo;
                operation.Redo();
                _undoHistory.Push(operation);
            }
            catch (Exception exception)
            {
                ThrowUndoRedoException(exception, operation);
            }
            finally
            {
                RedoHistoryChanged?.Invoke();
                UndoHistoryChanged?.Invoke();
                _currentState = State.Ready;
            }
        }

        public void RedoTo(IChangeOperation changeOperation)
        {
            IChangeOperation operation = null;

            try
            {
                // Redoes every operation above the target on the redo stack, then Redo redoes the
                // target itself.
                while (_redoHistory.Peek() != changeOperation)
                {
                    operation = _redoHistory.Pop();
                    _currentState = State.Redo;
                    operation.Redo();
                    _undoHistory.Push(operation);
                }
            }
            catch (Exception exception)
            {
                HandleException(exception, operation);
            }

            Redo();
        }

        /// <summary>
        /// Stack.ToArray lists the newest entry first, so index 0 is the next operation to undo;
        /// RedoHistory has the same order.
        /// </summary>
        public IChangeOperation[] UndoHistory => _undoHistory.ToArray();

        public IChangeOperation[] RedoHistory => _redoHistory.ToArray();
        
        public void AddChangeOperation(IChangeOperation changeOperation)
        {
            // Operations raised while an undo or redo is running are dropped here, so replayed
            // changes do not re-enter the history or clear the redo stack.
            if (_currentState == State.Ready)
            {
                if (ShouldAggregate(changeOperation))
                {
                    AggregateEditOperation(changeOperation);
                }
                else
                {
                    _undoHistory.Push(changeOperation);
                    UndoHistoryChanged?.Invoke();
                    // Any non-merged push ends the open aggregate, so a later matching edit starts
                    // a new group.
                    _aggregateOperation = null;
                }

                // The time is stored after each recorded operation, merged or not, so a steady
                // stream of edits each under 100 ms apart keeps extending one group.
                _lastAddedOperationTime = DateTime.Now;

                // A new change makes the redone branch unreachable, so the redo stack is always
                // emptied here.
                _redoHistory.Clear();
                RedoHistoryChanged?.Invoke();
            }
        }

        public void Clear()
        {
            _undoHistory.Clear();
            _redoHistory.Clear();
            RedoHistoryChanged?.Invoke();
            UndoHistoryChanged?.Invoke();
        }

        private void HandleException(Exception e, IChangeOperation operation)
        {
            UndoHistoryChanged?.Invoke();
            RedoHistoryChanged?.Invoke();
            _currentState = State.Ready;
            ThrowUndoRedoException(e, operation);
        }

        private UndoRedoException ThrowUndoRedoException(Exception e, IChangeOperation operation)
        {
            // One level of InnerException is unwrapped. For example, the TargetInvocationException
            // that reflection's SetValue raises around a failing setter is reported with the
            // setter's own message.
            throw new UndoRedoException(e.InnerException != null ? e.InnerException : e, operation != null ? operation.ToString() : "");
        }
    }
}
