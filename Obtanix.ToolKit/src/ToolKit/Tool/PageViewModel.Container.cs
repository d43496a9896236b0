using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The page shown as a container of controls: its view shows the controls of the current page,
    /// and when the page changes the old page's controls leave and the new page's come.
    /// </summary>
    public abstract partial class PageViewModel : IContainerViewModel
    {
        private Page _containerPage;
        private Action<IControlDescriptor> _childAdded;

        /// <summary>
        /// A new listener is first given the controls already on the page, last first, so each
        /// added at the front leaves them in the page's order.
        /// </summary>
        public event Action<IControlDescriptor> ChildAdded
        {
            add
            {
                _childAdded += value;
                AttachContainerPage(CurrentPage);
                foreach (var child in Enumerable.Reverse(ControlsOf(_containerPage)))
                {
                    value(child);
                }
            }
            remove { _childAdded -= value; }
        }

        public event Action<IControlDescriptor> ChildRemoved;

        public event Action<IToolGraphNode> ContainerNodeChanged;

        public event Action<IToolGraphNode> ContainerNodeLoaded;

        public IToolGraphNode ContainerNode => CurrentPage;

        public bool LoadingContainerNode { get; private set; }

        ParameterDocumentUserRegistry.PollingGroupProviderDelegate IContainerViewModel.PollingGroupProvider => PollingGroupProvider;

        /// <summary>
        /// The view follows the new page: the old page's controls are taken away, the new page's
        /// added, then the designer hears of the new node and that it is loaded.
        /// </summary>
        private void SwitchContainerPage(Page page)
        {
            if (page == _containerPage)
            {
                return;
            }
            LoadingContainerNode = true;
            try
            {
                var oldPage = _containerPage;
                DetachContainerPage();
                foreach (var child in ControlsOf(oldPage))
                {
                    ChildRemoved?.Invoke(child);
                }
                AttachContainerPage(page);
                foreach (var child in Enumerable.Reverse(ControlsOf(page)))
                {
                    _childAdded?.Invoke(child);
                }
            }
            finally
            {
                LoadingContainerNode = false;
            }
            // With no page shown there is no node to follow.
            if (page != null)
            {
                ContainerNodeChanged?.Invoke(page);
                ContainerNodeLoaded?.Invoke(page);
            }
        }

        private void AttachContainerPage(Page page)
        {
            if (_containerPage != null || page == null)
            {
                return;
            }
            _containerPage = page;
            _containerPage.ChildAdded += ContainerPageChildAdded;
            _containerPage.ChildRemoved += ContainerPageChildRemoved;
        }

        private void DetachContainerPage()
        {
            if (_containerPage == null)
            {
                return;
            }
            _containerPage.ChildAdded -= ContainerPageChildAdded;
            _containerPage.ChildRemoved -= ContainerPageChildRemoved;
            _containerPage = null;
        }

        private void ContainerPageChildAdded(IToolGraphNode child)
        {
            if (child is IControlDescriptor controlDescriptor)
            {
                _childAdded?.Invoke(controlDescriptor);
            }
        }

        private void ContainerPageChildRemoved(IToolGraphNode child)
        {
            if (child is IControlDescriptor controlDescriptor)
            {
                ChildRemoved?.Invoke(controlDescriptor);
            }
        }

        private static IControlDescriptor[] ControlsOf(Page page)
        {
            return page == null ? new IControlDescriptor[0] : page.Children.OfType<IControlDescriptor>().ToArray();
        }
    }
}
