using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    public partial class PagesViewModel
    {
        /// <summary>
        /// One controller per visibility rule of the view, registered for the parameter documents
        /// handed in, and one for the home page when the view shows it. Each tells at once what it
        /// decides; the page list is built after.
        /// </summary>
        partial void BuildVisibilityControllers(BaseView view)
        {
            var guids = Flatten(view.PageContainers).Select(container => container.Guid).ToList();
            var toolDocument = ToolDocument ?? view.GetService(typeof(ToolDocument)) as ToolDocument;
            _buildingVisibilityControllers = true;
            try
            {
                _visibilityControllers.AddRange(PageContainersVisibilityControllerFactory.Build(view.PageContainersVisibilityConfigurations, guids,
                    VisibilityRegistry, VisibilityPollingGroupProvider, toolDocument));
                foreach (var controller in _visibilityControllers)
                {
                    controller.PageContainerVisibilityChanged += PageContainerVisibilityChanged;
                }
            }
            finally
            {
                _buildingVisibilityControllers = false;
            }
        }
    }
}
