using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Holds the open tool document and tells when one is created, opened or closed.
    /// </summary>
    public interface IToolDocumentProvider
    {
        ToolDocument ToolDocument { get; }

        event Action NewToolDocumentOpened;

        event Action ToolDocumentOpened;

        event Action<ToolDocument> ToolDocumentClosed;
    }
}
