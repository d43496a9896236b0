namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Reads the original settings file's values and writes the converted file's values by setting name.
    /// </summary>
    public interface ISettingsAccess1 : ISettingsWrite1
    {
        string GetOriginalEnumeratedValue(string settingName);

        float GetOriginalFloat32Value(string settingName);
    }
}
