using System;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// An entry of a navigation History, found again by its guid. History may dispose an entry
    /// more than once.
    /// </summary>
    public interface IHistoryItem : IDisposable
    {
        Guid Guid { get; }
    }
}
