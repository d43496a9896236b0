using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The view model of a view that shows the controls of a container node (a page, a panel):
    /// it tells the view which controls come and go, and the designer when the view shows another
    /// node. While a new node's controls are being added LoadingContainerNode is true; then
    /// ContainerNodeLoaded is raised.
    /// </summary>
    public interface IContainerViewModel
    {
        event Action<IControlDescriptor> ChildAdded;

        event Action<IControlDescriptor> ChildRemoved;

        event Action<IToolGraphNode> ContainerNodeChanged;

        event Action<IToolGraphNode> ContainerNodeLoaded;

        IToolGraphNode ContainerNode { get; }

        bool LoadingContainerNode { get; }

        int LayoutVersion { get; }

        ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; }

        ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; }
    }
}
