using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component that rebinds itself when the tool's device specifications (SIDs) change;
    /// what it cannot rebind it reports.
    /// </summary>
    public interface ISpecificationChangeListener
    {
        void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport);
    }
}
