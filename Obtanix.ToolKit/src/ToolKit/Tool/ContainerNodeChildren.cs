using System;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The controls a container view shows, for the view models of containers
    /// (IContainerViewModel): a new listener is first given the controls already in the node, last
    /// first, so each added at the front leaves them in the node's order; then the node's added
    /// and removed controls follow. Switching to another node takes the old node's controls away
    /// and adds the new node's.
    /// </summary>
    internal sealed class ContainerNodeChildren : IDisposable
    {
        private IToolGraphNode _node;
        private Action<IControlDescriptor> _childAdded;

        public ContainerNodeChildren(IToolGraphNode node)
        {
            Attach(node);
        }

        public event Action<IControlDescriptor> ChildRemoved;

        public event Action<IToolGraphNode> ContainerNodeChanged;

        public event Action<IToolGraphNode> ContainerNodeLoaded;

        public IToolGraphNode Node => _node;

        public bool Loading { get; private set; }

        public void AddChildAddedHandler(Action<IControlDescriptor> handler)
        {
            _childAdded += handler;
            foreach (var child in Enumerable.Reverse(ControlsOf(_node)))
            {
                handler(child);
            }
        }

        public void RemoveChildAddedHandler(Action<IControlDescriptor> handler)
        {
            _childAdded -= handler;
        }

        /// <summary>
        /// Shows the controls of another node.
        /// </summary>
        public void Switch(IToolGraphNode node)
        {
            if (ReferenceEquals(node, _node))
            {
                return;
            }
            Loading = true;
            try
            {
                var oldNode = _node;
                Detach();
                foreach (var child in ControlsOf(oldNode))
                {
                    ChildRemoved?.Invoke(child);
                }
                Attach(node);
                foreach (var child in Enumerable.Reverse(ControlsOf(node)))
                {
                    _childAdded?.Invoke(child);
                }
            }
            finally
            {
                Loading = false;
            }
            ContainerNodeChanged?.Invoke(node);
            ContainerNodeLoaded?.Invoke(node);
        }

        public void Dispose()
        {
            Detach();
            _childAdded = null;
            ChildRemoved = null;
        }

        private void Attach(IToolGraphNode node)
        {
            _node = node;
            if (_node != null)
            {
                _node.ChildAdded += NodeChildAdded;
                _node.ChildRemoved += NodeChildRemoved;
            }
        }

        private void Detach()
        {
            if (_node != null)
            {
                _node.ChildAdded -= NodeChildAdded;
                _node.ChildRemoved -= NodeChildRemoved;
                _node = null;
            }
        }

        private void NodeChildAdded(IToolGraphNode child)
        {
            if (child is IControlDescriptor controlDescriptor)
            {
                _childAdded?.Invoke(controlDescriptor);
            }
        }

        private void NodeChildRemoved(IToolGraphNode child)
        {
            if (child is IControlDescriptor controlDescriptor)
            {
                ChildRemoved?.Invoke(controlDescriptor);
            }
        }

        private static IControlDescriptor[] ControlsOf(IToolGraphNode node)
        {
            return node == null ? new IControlDescriptor[0] : node.Children.OfType<IControlDescriptor>().ToArray();
        }
    }
}
