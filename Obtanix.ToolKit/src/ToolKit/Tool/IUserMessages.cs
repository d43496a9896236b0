namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Collects the messages of a check over a view (a specification change, a visibility
    /// configuration), for the view named by View.
    /// </summary>
    public interface IUserMessages
    {
        BaseView View { get; }

        void AddMessage(string message);
    }
}
