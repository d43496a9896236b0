namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// The application state that decides whether a hit may be hidden on screen.
    /// </summary>
    public interface ISearchStateService
    {
        bool OpenedInDesignMode { get; }

        bool IsConnected { get; }
    }
}
