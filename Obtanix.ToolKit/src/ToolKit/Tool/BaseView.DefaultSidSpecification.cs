using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    public partial class BaseView
    {
        /// <summary>
        /// A device of the view was given another default SID specification: every component of
        /// the view rebinds its parameters to the view's specifications, and reports to the
        /// messages what it could not rebind.
        /// </summary>
        public void DefaultSidSpecificationChanged(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap, IUserMessages specificationChangedReport)
        {
            foreach (var listener in GetAllNodesInGraph<ISpecificationChangeListener>().ToList())
            {
                listener.SpecificationChanged(_toolDeviceToSidSpecificationsMaps, specificationChangedReport);
            }
        }
    }
}
