using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The pages and folders on one level of a view, in order: all of them, or only those shown.
    /// </summary>
    public interface IPageContainerCollection : IEnumerable<IPageContainer>
    {
        int Count { get; }
    }
}
