namespace Obtanix.ToolKit.Interfaces
{
    /// <summary>
    /// A dialog's view model that offers help: the text of the help and the title it is shown under.
    /// </summary>
    public interface IDialogHelpProvider
    {
        string HelpMessage { get; }

        string HelpTitle { get; }
    }
}
