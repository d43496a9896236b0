/*
 * Describes one named setting whose two compared values are given as strings.
 */
namespace Obtanix.ToolKit.Settings {


    public interface ISettingsValueDifference {
        string Name { get; }

        string Value1 { get; }

        string Value2 { get; }


    }


}
