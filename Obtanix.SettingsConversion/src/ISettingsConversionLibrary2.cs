namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A conversion plug-in that converts settings of the specifications it accepts into its
    /// Specification, through ISettingsAccess2.
    /// </summary>
    public interface ISettingsConversionLibrary2
    {
        string Specification { get; }

        bool CanConvertFrom(string sidSpecification);

        void Convert(string sidSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages);
    }
}
