using System;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A page or a page folder: something a view lists and navigation goes to by its guid.
    /// </summary>
    public interface IPageContainer : IToolGraphNode
    {
        Guid Guid { get; }

        LocalizedString Name { get; set; }

        string DisplayName { get; }

        /// <summary>
        /// The pages and folders directly inside this one; always empty for a page.
        /// </summary>
        PageContainerCollection PageContainers { get; }
    }
}
