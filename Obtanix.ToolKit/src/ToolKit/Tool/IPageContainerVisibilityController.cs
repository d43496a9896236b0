using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Tells whether pages and folders are shown. A new handler is told the current visibility of
    /// every page or folder the controller decides at once, then each change.
    /// </summary>
    public interface IPageContainerVisibilityController : IDisposable
    {
        event Action<Guid, bool> PageContainerVisibilityChanged;
    }
}
