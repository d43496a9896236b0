using System;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control that holds controls, as the container its view and designer follow: the controls
    /// added to and removed from its node; its node never changes.
    /// </summary>
    public partial class ContainerViewModel : IContainerViewModel
    {
        private Action<IControlDescriptor> _controlAdded;
        private Action<IControlDescriptor> _controlRemoved;

        event Action<IControlDescriptor> IContainerViewModel.ChildAdded
        {
            add
            {
                if (_controlAdded == null)
                {
                    ChildAdded += OnControlAdded;
                }
                _controlAdded += value;
                // A new listener is first given the controls already in the node, as the page's
                // view model does (PageViewModel.Container), so the view shows them.
                foreach (var child in ContainerNode.Children.OfType<IControlDescriptor>().Reverse().ToArray())
                {
                    value(child);
                }
            }
            remove
            {
                _controlAdded -= value;
                if (_controlAdded == null)
                {
                    ChildAdded -= OnControlAdded;
                }
            }
        }

        event Action<IControlDescriptor> IContainerViewModel.ChildRemoved
        {
            add
            {
                if (_controlRemoved == null)
                {
                    ChildRemoved += OnControlRemoved;
                }
                _controlRemoved += value;
            }
            remove
            {
                _controlRemoved -= value;
                if (_controlRemoved == null)
                {
                    ChildRemoved -= OnControlRemoved;
                }
            }
        }

        event Action<IToolGraphNode> IContainerViewModel.ContainerNodeChanged { add { } remove { } }

        event Action<IToolGraphNode> IContainerViewModel.ContainerNodeLoaded { add { } remove { } }

        bool IContainerViewModel.LoadingContainerNode => false;

        private void OnControlAdded(IToolGraphNode child)
        {
            if (child is IControlDescriptor controlDescriptor)
            {
                _controlAdded?.Invoke(controlDescriptor);
            }
        }

        private void OnControlRemoved(IToolGraphNode child)
        {
            if (child is IControlDescriptor controlDescriptor)
            {
                _controlRemoved?.Invoke(controlDescriptor);
            }
        }
    }
}
