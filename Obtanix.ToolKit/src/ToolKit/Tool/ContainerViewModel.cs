using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a control that holds other controls: passes on the children added to and
    /// removed from its node, and hands its children the page's registry and polling group
    /// provider.
    /// </summary>
    public partial class ContainerViewModel : ComponentViewModelBase
    {
        public ContainerViewModel(IToolGraphNode containerNode, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(containerNode, serviceProvider)
        {
            ContainerNode = containerNode;
            ParameterDocumentUserRegistry = registry;
            PollingGroupProvider = pollingGroupProvider;
            ContainerNode.ChildAdded += OnChildAdded;
            ContainerNode.ChildRemoved += OnChildRemoved;
        }

        public event Action<IToolGraphNode> ChildAdded;

        public event Action<IToolGraphNode> ChildRemoved;

        public IToolGraphNode ContainerNode { get; }

        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; }

        public ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; }

        /// <summary>
        /// The tool's layout version; -1 when the services hold no ILayoutVersionProvider.
        /// </summary>
        public int LayoutVersion => GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider layoutVersionProvider ? layoutVersionProvider.LayoutVersion : -1;

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            ContainerNode.ChildAdded -= OnChildAdded;
            ContainerNode.ChildRemoved -= OnChildRemoved;
            base.Dispose();
        }

        private void OnChildAdded(IToolGraphNode child)
        {
            ChildAdded?.Invoke(child);
        }

        private void OnChildRemoved(IToolGraphNode child)
        {
            ChildRemoved?.Invoke(child);
        }
    }
}
