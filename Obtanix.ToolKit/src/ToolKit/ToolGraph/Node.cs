/*
 * Keeps a tool's elements as a graph in which each node holds an ordered child list and a list of
 * its parents, kept in step by InsertChild and RemoveChildAt. Each node subscribes to its
 * children's SubGraphChanged and raises it again, so a change anywhere below reaches every
 * ancestor. Change operations go to an open aggregate on the node, else to the node's own history,
 * else to its first parent, and so on upward. A binary load holds the children aside until
 * OnDeserialized, which also runs the deferred help-child work. BeginAggregatingChangeOperations
 * and EndAggregatingChangeOperations must be called in pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKitCore.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ToolGraph
{
    /// <summary>
    /// Base of every element of a tool: views, pages, folders and control descriptors. A node keeps
    /// its children in order and knows all its parents (a shared node has more than one). Property
    /// changes are raised through SignalPropertyChanged; a change that comes with an
    /// IChangeOperation is recorded in the change history of the page above it, so it can be
    /// undone.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class Node : IToolGraphNode, ISerializable
    {
        /// <summary>
        /// Order is meaningful: the index is the page order or z-order. The binary form stores the
        /// same list as an array.
        /// </summary>
        [JsonProperty("Children")]
        [JsonConverter(typeof(SortedNodesConditionalJsonConverter))]
        private SortedNodeCollection _children = new SortedNodeCollection();

        /// <summary>
        /// Never stored. NodeDeserialized rebuilds it from each parent's children. More than one
        /// entry makes the node shared.
        /// </summary>
        [NonSerialized]
        private Collection<IToolGraphNode> _parents = new Collection<IToolGraphNode>();

        /// <summary>
        /// Only this node's own provider; GetService falls back to the parents when it has no
        /// answer.
        /// </summary>
        [NonSerialized]
        private IServiceProvider _serviceProvider;

        /// <summary>
        /// Non-null only while _aggregationDepth is above zero. While it is set, AddChangeOperation
        /// gathers into it instead of passing operations on.
        /// </summary>
        [NonSerialized]
        private AggregateOperation _aggregateOperation;

        /// <summary>
        /// Nesting level: only the outermost Begin creates the aggregate, and only the outermost
        /// End records it.
        /// </summary>
        [NonSerialized]
        private int _aggregationDepth;

        /// <summary>
        /// Lets an aggregate that gathered nothing, such as a move that moved nothing, be dropped
        /// instead of becoming an empty undo step.
        /// </summary>
        [NonSerialized]
        private int _aggregatedCount;

        /// <summary>
        /// Set only between the binary constructor and NodeDeserialized. The help-child methods
        /// check it to defer their work until the children are in.
        /// </summary>
        [NonSerialized]
        private IToolGraphNode[] _serializedChildren;

        /// <summary>
        /// While above zero, ChildAdded, ChildRemoved and ChildrenOrderChanged are held back, but
        /// SubGraphChanged is still raised.
        /// </summary>
        [NonSerialized]
        private int _notificationSuspensions;

        [NonSerialized]
        private bool _isDisposed;

        protected Node()
        {
        }

        /// <summary>
        /// Binary form: the children are stored under "_children"; the parents are rebuilt from
        /// them once the whole graph has been read.
        /// </summary>
        protected Node(SerializationInfo info, StreamingContext context)
        {
            // The array's elements may still be incomplete here; they are taken over once the
            // whole graph has been read (NodeDeserialized).
            _serializedChildren = info.CanGetValue("_children") ? info.Get<IToolGraphNode[]>("_children") : null;
            // Start empty. NodeDeserialized moves the held array in and links each child back to
            // this node.
            _children = new SortedNodeCollection();
            _parents = new Collection<IToolGraphNode>();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Parents and event handlers are not written. A loaded or copied graph rebuilds its
            // parent links from this array and starts with no listeners.
            info.AddValue("_children", _children.ToArray());
        }

        [OnDeserialized]
        private void NodeDeserialized(StreamingContext context)
        {
            // Null checks, so the steps below work however the fields were set during the load.
            if (_parents == null)
            {
                _parents = new Collection<IToolGraphNode>();
            }
            if (_children == null)
            {
                _children = new SortedNodeCollection();
            }
            if (_serializedChildren != null)
            {
                // By now the whole graph has been read, so the elements are complete. Clearing the
                // field ends the deferral that the help-child methods check.
                _children.AddRange(_serializedChildren);
                _serializedChildren = null;
            }
            // With JSON a child object may be completed after its parent, so the link is made from
            // the parent's side; Contains keeps a shared child from being linked twice.
            foreach (var child in _children.ToArray())
            {
                // Null entries are dropped. The loop runs over a ToArray snapshot, so removing
                // from _children here is allowed.
                if (child == null)
                {
                    _children.Remove(child);
                    continue;
                }
                if (!child.Parents.Contains(this))
                {
                    child.Parents.Add(this);
                }
            }
            // Runs the help-child additions deferred during the load, now that the loaded children
            // exist. Otherwise a help child could have been added although one was already loaded.
            CompletePendingHelpInformation();
        }

        #region Events

        /// <summary>
        /// Events are not serialized, so a deep copy or a loaded graph has no subscribers until
        /// someone subscribes again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event Action<IToolGraphNode> ChildAdded;

        [field: NonSerialized]
        public event Action<IToolGraphNode> ChildRemoved;

        [field: NonSerialized]
        public event Action<bool> SharingChanged;

        [field: NonSerialized]
        public event Action ChildrenOrderChanged;

        /// <summary>
        /// Raised for a change anywhere below this node (the node itself included), with the node
        /// that changed and the kind of change.
        /// </summary>
        [field: NonSerialized]
        public event Action<IToolGraphNode, NodeChangeType> SubGraphChanged;

        #endregion

        #region Graph

        /// <summary>
        /// The live list. Code that edits it directly skips the parent links, events and undo
        /// records that InsertChild and RemoveChildAt keep.
        /// </summary>
        public SortedNodeCollection Children => _children;

        public Collection<IToolGraphNode> Parents => _parents;

        /// <summary>
        /// A node with no parent is a root or is detached; it counts as not shared.
        /// </summary>
        public bool IsShared => _parents.Count > 1;

        public bool IsSharedAtAnyLevel
        {
            get
            {
                if (IsShared)
                {
                    return true;
                }
                // Stops at the first shared ancestor. Example: page P sits in two folders and
                // control C sits only in P; C itself is not shared, but this returns true.
                bool shared = false;
                ForEachParentInGraph<IToolGraphNode>(parent =>
                {
                    shared = parent.IsShared;
                    return !shared;
                });
                return shared;
            }
        }

        public bool IsDisposed => _isDisposed;

        /// <summary>
        /// Services asked of this node and not found here are asked of its parents, and so on up
        /// to the root, whose provider is set by the tool document.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
            set { _serviceProvider = value; }
        }

        public virtual object GetService(Type serviceType)
        {
            var service = _serviceProvider?.GetService(serviceType);
            if (service != null)
            {
                return service;
            }
            // Own provider first, then each parent in order; the first non-null answer wins, and
            // null comes back when nothing has the service. For a shared node, the parent listed
            // first is asked first.
            foreach (var parent in _parents.ToArray())
            {
                service = parent.GetService(serviceType);
                if (service != null)
                {
                    return service;
                }
            }
            return null;
        }

        public int IndexOf(IToolGraphNode child)
        {
            return _children.IndexOf(child);
        }

        public virtual bool CanParent(IToolGraphNode child)
        {
            // Rejects null, the node itself and any of its ancestors, so no cycle forms. Example:
            // A is the parent of B; B.CanParent(A) is false.
            return child != null && child != this && !IsParentedAtAnyLevelBy(child);
        }

        public virtual bool CanParent(Type childType)
        {
            // Accepts every type; subclasses narrow it.
            return true;
        }

        public virtual bool CanInsertChild(IToolGraphNode child, int index)
        {
            // An index equal to Count means appending.
            return CanParent(child) && index >= 0 && index <= _children.Count;
        }

        public virtual bool CanRemoveChild(IToolGraphNode child)
        {
            return _children.Contains(child);
        }

        public virtual bool CanRemoveChildren(IToolGraphNode[] children)
        {
            return children != null && children.All(CanRemoveChild);
        }

        public virtual bool ChildrenCanBeMoved => true;

        public virtual void AddChild(IToolGraphNode child)
        {
            InsertChild(child, _children.Count);
        }

        public virtual IToolGraphNode InsertChild(IToolGraphNode child, int index)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }
            // Unlike CanInsertChild, an out-of-range index is not rejected here; the child is
            // appended instead.
            if (index < 0 || index > _children.Count)
            {
                index = _children.Count;
            }
            // Read before the new parent link is added, so a change from one parent to two raises
            // SharingChanged on the child.
            bool wasShared = child.IsShared;
            _children.Insert(index, child);
            child.Parents.Add(this);
            child.PropertyChanged += ChildPropertyChanged;
            if (child is Node node)
            {
                // This subscription is what makes changes below the child bubble up through this
                // node.
                node.SubGraphChanged += ChildSubGraphChanged;
                if (wasShared != node.IsShared)
                {
                    node.SignalSharingChanged();
                }
            }
            // The index is kept with the operation so undo can put the child back in the same
            // place. The operation goes through aggregation or the history.
            AddChangeOperation(new AddOperation(this, child, index));
            if (_notificationSuspensions == 0)
            {
                ChildAdded?.Invoke(child);
            }
            SignalSubGraphChanged(child, NodeChangeType.Added);
            return child;
        }

        public virtual void RemoveChild(IToolGraphNode child)
        {
            int index = _children.IndexOf(child);
            if (index < 0)
            {
                return;
            }
            RemoveChildAt(index);
        }

        public void RemoveChildAt(int index)
        {
            // The index must be valid; the list indexer throws otherwise. The child is unlinked
            // but not disposed.
            var child = _children[index];
            _children.RemoveAt(index);
            child.PropertyChanged -= ChildPropertyChanged;
            if (child is Node node)
            {
                node.SubGraphChanged -= ChildSubGraphChanged;
            }
            // If the child drops from two parents to one, it raises SharingChanged.
            child.RemoveParent(this);
            AddChangeOperation(new RemoveOperation(this, child, index));
            if (_notificationSuspensions == 0)
            {
                ChildRemoved?.Invoke(child);
            }
            SignalSubGraphChanged(child, NodeChangeType.Removed);
        }

        public void ReplaceChild(IToolGraphNode child, IToolGraphNode replacement)
        {
            int index = _children.IndexOf(child);
            if (index < 0)
            {
                return;
            }
            // Removal and insertion form one undo step. If InsertChild throws on a null
            // replacement, the finally still closes the aggregate, which then holds only the
            // removal.
            BeginAggregatingChangeOperations("Replace component");
            try
            {
                RemoveChildAt(index);
                InsertChild(replacement, index);
            }
            finally
            {
                EndAggregatingChangeOperations();
            }
        }

        public void RemoveParent(IToolGraphNode parent)
        {
            bool wasShared = IsShared;
            // Removes one link. If the same parent was added twice, one link remains and the node
            // still counts as shared.
            _parents.Remove(parent);
            if (wasShared != IsShared)
            {
                SignalSharingChanged();
            }
        }

        public bool IsParentedBy(Type parentType)
        {
            // Looks at direct parents only.
            return _parents.Any(parent => parentType.IsInstanceOfType(parent));
        }

        public bool IsParentOf(IToolGraphNode child)
        {
            return _children.Contains(child);
        }

        public bool IsParentAtAnyLevelOfType(Type parentType)
        {
            bool found = false;
            ForEachParentInGraph<IToolGraphNode>(parent =>
            {
                // Ancestors only, not this node: true when any node above is of the given type.
                found = parentType.IsInstanceOfType(parent);
                return !found;
            });
            return found;
        }

        public bool IsParentedAtAnyLevelBy(IToolGraphNode node)
        {
            bool found = false;
            ForEachParentInGraph<IToolGraphNode>(parent =>
            {
                // CanParent uses this check to refuse a child that is already above this node.
                found = parent == node;
                return !found;
            });
            return found;
        }

        public bool IsChildAtAnyLevelOfType(Type childType)
        {
            bool found = false;
            ForEachNodeInGraph<IToolGraphNode>(node =>
            {
                // The walk starts at this node, which is excluded, so only descendants count.
                found = node != this && childType.IsInstanceOfType(node);
                return !found;
            });
            return found;
        }

        /// <summary>
        /// Walks this node and everything below it, depth first, each node once even when shared;
        /// the action returns false to stop the walk.
        /// </summary>
        public void ForEachNodeInGraph<T>(Func<T, bool> nodeAction) where T : class
        {
            // The visited set makes a shared node, reached along several paths, visited only once.
            var visited = new HashSet<IToolGraphNode>();
            Walk(this, visited, node => node.Children, nodeAction);
        }

        /// <summary>
        /// Walks the parents, their parents and so on (this node excluded), each once.
        /// </summary>
        public void ForEachParentInGraph<T>(Func<T, bool> nodeAction) where T : class
        {
            // Seeding this node keeps it out of the upward walk even if some path above leads back
            // to it.
            var visited = new HashSet<IToolGraphNode> { this };
            foreach (var parent in _parents.ToArray())
            {
                if (!Walk(parent, visited, node => node.Parents, nodeAction))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A false from the action returns false all the way up and stops the whole walk. Nodes
        /// that are not of type T are still walked through but are not passed to the action. The
        /// ToArray snapshot lets the action change the graph.
        /// </summary>
        private static bool Walk<T>(IToolGraphNode node, HashSet<IToolGraphNode> visited, Func<IToolGraphNode, IEnumerable<IToolGraphNode>> next, Func<T, bool> nodeAction) where T : class
        {
            if (!visited.Add(node))
            {
                return true;
            }
            if (node is T typed && !nodeAction(typed))
            {
                return false;
            }
            foreach (var other in next(node).ToArray())
            {
                if (visited.Contains(other))
                {
                    continue;
                }
                if (!Walk(other, visited, next, nodeAction))
                {
                    return false;
                }
            }
            return true;
        }

        public IEnumerable<IToolGraphNode> GetAllNodesInGraph()
        {
            // Built eagerly, so the result is a snapshot that later graph changes do not affect.
            var nodes = new List<IToolGraphNode>();
            ForEachNodeInGraph<IToolGraphNode>(node =>
            {
                nodes.Add(node);
                return true;
            });
            return nodes;
        }

        #endregion

        #region Order

        public void MoveChild(IToolGraphNode child, int destinationIndex)
        {
            int index = _children.IndexOf(child);
            // The destination is an index in the list as it stands; out-of-range destinations and
            // unknown children are ignored.
            if (index < 0 || destinationIndex < 0 || destinationIndex >= _children.Count || index == destinationIndex)
            {
                return;
            }
            _children.RemoveAt(index);
            // Example: [A,B,C] with MoveChild(A,2) gives [B,C] after the removal, then [B,C,A].
            // Because destinationIndex is below Count, it is still valid after the removal.
            _children.Insert(destinationIndex, child);
            AddChangeOperation(new ZOrderOperation(this, child, index, destinationIndex));
            SignalChildrenOrderChanged();
        }

        public virtual bool CanMoveChildUp(IToolGraphNode child)
        {
            return ChildrenCanBeMoved && _children.IndexOf(child) > 0;
        }

        public virtual bool CanMoveChildDown(IToolGraphNode child)
        {
            int index = _children.IndexOf(child);
            return ChildrenCanBeMoved && index >= 0 && index < _children.Count - 1;
        }

        public virtual void MoveChildUp(IToolGraphNode child)
        {
            if (CanMoveChildUp(child))
            {
                MoveChild(child, _children.IndexOf(child) - 1);
            }
        }

        public virtual void MoveChildDown(IToolGraphNode child)
        {
            if (CanMoveChildDown(child))
            {
                MoveChild(child, _children.IndexOf(child) + 1);
            }
        }

        public virtual bool CanMoveChildrenUp(IToolGraphNode[] children)
        {
            // All the given nodes must be children, and the highest of them must not already be at
            // index 0.
            return children != null && children.Length > 0 && ChildrenCanBeMoved && children.All(_children.Contains)
                   && children.Min(child => _children.IndexOf(child)) > 0;
        }

        public virtual bool CanMoveChildrenDown(IToolGraphNode[] children)
        {
            return children != null && children.Length > 0 && ChildrenCanBeMoved && children.All(_children.Contains)
                   && children.Max(child => _children.IndexOf(child)) < _children.Count - 1;
        }

        /// <summary>
        /// The selected children move one place together, keeping their order among themselves.
        /// </summary>
        public virtual void MoveChildrenUp(IToolGraphNode[] children)
        {
            if (!CanMoveChildrenUp(children))
            {
                return;
            }
            BeginAggregatingChangeOperations("Move up");
            try
            {
                // Lowest index first, so each child moves into a place already left free. Example:
                // [A,B,C,D] with B and C moved up gives [B,A,C,D], then [B,C,A,D].
                foreach (var child in children.OrderBy(c => _children.IndexOf(c)))
                {
                    MoveChild(child, _children.IndexOf(child) - 1);
                }
            }
            finally
            {
                EndAggregatingChangeOperations();
            }
        }

        public virtual void MoveChildrenDown(IToolGraphNode[] children)
        {
            if (!CanMoveChildrenDown(children))
            {
                return;
            }
            BeginAggregatingChangeOperations("Move down");
            try
            {
                // Highest index first, for the same reason as moving up.
                foreach (var child in children.OrderByDescending(c => _children.IndexOf(c)))
                {
                    MoveChild(child, _children.IndexOf(child) + 1);
                }
            }
            finally
            {
                EndAggregatingChangeOperations();
            }
        }

        protected void SignalChildrenOrderChanged()
        {
            if (_notificationSuspensions == 0)
            {
                ChildrenOrderChanged?.Invoke();
            }
            // Listeners of the sub-graph see a reorder as a property change of this node.
            SignalSubGraphChanged(this, NodeChangeType.PropertyChanged);
        }

        public void SuspendChildrenOrParentsChangedNotificatons()
        {
            _notificationSuspensions++;
        }

        public void ResumeChildrenOrParentsChangedNotifications()
        {
            // Calls must be paired. A resume with no suspension left is ignored, so the count
            // never goes below zero.
            if (_notificationSuspensions > 0)
            {
                _notificationSuspensions--;
            }
        }

        #endregion

        #region Copy and paste

        public virtual bool CanPasteChild(IToolGraphNode child)
        {
            return CanParent(child);
        }

        public virtual void PasteChild(IToolGraphNode child)
        {
            AddChild(child);
        }

        /// <summary>
        /// A deep copy through the binary form, so every node below is copied and none is shared
        /// with the original.
        /// </summary>
        public T DeepCopy<T>() where T : IToolGraphNode
        {
            using (var stream = new MemoryStream())
            {
                // Parent links and events are not written, so the copy's root has no parents.
                // Nodes shared inside the copied sub-graph stay shared with each other in the
                // copy, and the cast throws if the root is not a T.
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Position = 0;
                var copy = (T)formatter.Deserialize(stream);
                copy.ForEachNodeInGraph<IToolGraphNode>(node =>
                {
                    // Runs only after the whole copy exists, so each node can rely on its children
                    // and parent links being in place.
                    node.DeserializationFinished();
                    return true;
                });
                return copy;
            }
        }

        /// <summary>
        /// Hook for subclasses; does nothing here.
        /// </summary>
        public virtual void DeserializationFinished()
        {
        }

        #endregion

        #region Changes

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // After the node's own listeners, the change goes up the graph as a sub-graph change.
            SignalSubGraphChanged(this, NodeChangeType.PropertyChanged);
        }

        /// <summary>
        /// Records the operation for undo, then raises PropertyChanged with the edited property.
        /// </summary>
        protected void SignalPropertyChanged(IChangeOperation changeOperation)
        {
            AddChangeOperation(changeOperation);
            // Operations without a property name give an empty name, which by the usual
            // PropertyChanged convention means any property may have changed.
            SignalPropertyChanged((changeOperation as INonGenericEditOperation)?.PropertyName ?? string.Empty);
        }

        protected void SignalSharingChanged()
        {
            SharingChanged?.Invoke(IsShared);
        }

        protected void SignalSubGraphChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            SubGraphChanged?.Invoke(node, changeType);
        }

        private void ChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void ChildSubGraphChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            // Each ancestor raises the event again, so a change of a shared node travels up every
            // chain of its parents.
            SignalSubGraphChanged(node, changeType);
        }

        /// <summary>
        /// The change history that this node records into itself, if any (a page has one); others
        /// hand the operation to their parent.
        /// </summary>
        protected virtual ChangeHistory OwnChangeHistory => null;

        public void AddChangeOperation(IChangeOperation changeOperation)
        {
            // An open aggregate on this node catches the operation, including operations passed up
            // from children, since they come through this method.
            if (_aggregateOperation != null)
            {
                _aggregateOperation.Aggregate(changeOperation);
                _aggregatedCount++;
                return;
            }
            var history = OwnChangeHistory;
            if (history != null)
            {
                history.AddChangeOperation(changeOperation);
                return;
            }
            // Only the first parent gets the operation. With no history and no parent, the
            // operation is not kept.
            _parents.FirstOrDefault()?.AddChangeOperation(changeOperation);
        }

        public void BeginAggregatingChangeOperations(string aggregateName)
        {
            if (_aggregationDepth++ == 0)
            {
                _aggregateOperation = new AggregateOperation(aggregateName);
                _aggregatedCount = 0;
            }
        }

        public void EndAggregatingChangeOperations()
        {
            // An End without a matching Begin is ignored, and inner Ends only lower the depth.
            if (_aggregationDepth == 0 || --_aggregationDepth > 0)
            {
                return;
            }
            var aggregate = _aggregateOperation;
            _aggregateOperation = null;
            if (_aggregatedCount > 0)
            {
                // _aggregateOperation is already null here, so the aggregate itself goes to the
                // history or up to the parent.
                AddChangeOperation(aggregate);
            }
        }

        /// <summary>
        /// Changes made between the two calls (a drag, a live preview) form one undo step; when
        /// the change is cancelled they are undone instead of recorded.
        /// </summary>
        public void StartPreviewPropertyChanged()
        {
            BeginAggregatingChangeOperations("Change");
        }

        public void EndPreviewPropertyChanged(bool changeCanceled)
        {
            // A cancel reverts the changes only at the preview's own level. When nested deeper, it
            // just closes a level, and the changes stay in the outer aggregate.
            if (changeCanceled && _aggregationDepth == 1)
            {
                var aggregate = _aggregateOperation;
                _aggregateOperation = null;
                _aggregationDepth = 0;
                // The changes are already applied, so undoing the aggregate puts the properties
                // back, and nothing is recorded.
                aggregate.Undo();
                return;
            }
            EndAggregatingChangeOperations();
        }

        #endregion

        /// <summary>
        /// The name shown for a control: its identifier when it has one, else the parameter's.
        /// </summary>
        protected static string GetDisplayName(string identifier, string parameterDisplayName)
        {
            // A null or empty identifier falls back to the parameter's name.
            return string.IsNullOrEmpty(identifier) ? parameterDisplayName : identifier;
        }

        public virtual void Dispose()
        {
            // The flag makes a second call do nothing.
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            foreach (var child in _children.ToArray())
            {
                child.PropertyChanged -= ChildPropertyChanged;
                if (child is Node node)
                {
                    node.SubGraphChanged -= ChildSubGraphChanged;
                }
                // RemoveParent may raise SharingChanged on a child that drops from two parents to
                // one.
                child.RemoveParent(this);
                // A shared child still used elsewhere stays alive.
                if (child.Parents.Count == 0)
                {
                    child.Dispose();
                }
            }
        }
    }
}
