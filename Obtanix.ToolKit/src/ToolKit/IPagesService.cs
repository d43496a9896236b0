/*
 * Exposes a page collection, navigates to a page and reports page changes.
 */
using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public interface IPagesService
    {
        event Action<Page> PageChanged;

        void GoToPage(Page page);

        PageCollection PageCollection { get; }
    }
}
