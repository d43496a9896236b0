namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Writes setting values by setting name.
    /// </summary>
    public interface ISettingsWrite1
    {
        void SetValue(string settingName, float value);

        void SetEnumeratedValue(string settingName, string value);
    }
}
