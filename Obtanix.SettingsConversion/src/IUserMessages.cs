namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Tells the user what a conversion did, whether it runs interactively or silently.
    /// </summary>
    public interface IUserMessages
    {
        void AddError(string error);

        void AddWarning(string warning);

        void AddInformation(string information);
    }
}
