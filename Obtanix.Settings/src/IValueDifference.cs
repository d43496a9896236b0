using System.Globalization;

namespace Obtanix.Settings
{
    /// <summary>
    /// One setting whose value differs between two settings files: Value1 is the other file's
    /// value, Value2 the reference file's, as shown in lists; Export writes the difference to a
    /// report.
    /// </summary>
    public interface IValueDifference
    {
        string Name { get; }

        string Value1 { get; }

        string Value2 { get; }

        void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo);
    }
}
