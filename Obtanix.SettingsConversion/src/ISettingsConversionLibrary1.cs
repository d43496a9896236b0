namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A conversion plug-in that converts settings of the specifications it accepts into its
    /// Specification, through ISettingsAccess1.
    /// </summary>
    public interface ISettingsConversionLibrary1
    {
        string Specification { get; }

        bool CanConvertFrom(string sidSpecification);

        void Convert(string sidSpecification, ISettingsAccess1 settingsAccess, IUserMessages userMessages);
    }
}
