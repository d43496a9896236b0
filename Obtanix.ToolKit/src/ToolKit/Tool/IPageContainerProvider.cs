using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Finds a page or folder by its guid; a view offers it to the nodes below it.
    /// </summary>
    public interface IPageContainerProvider
    {
        IPageContainer GetPageContainer(Guid guid);
    }
}
