// Stand-in for the theme-generation enums of ActiproSoftware.Windows.Themes.Generation (not served):
// only the values 009's ThemeSwitcher names.
namespace ActiproSoftware.Windows.Themes.Generation
{
    public enum ThemeIntent
    {
        Light,
        Dark
    }

    public enum ColorFamilyName
    {
        LightBlue
    }

    public enum ArrowKind
    {
        Arrow
    }

    public enum BorderContrastKind
    {
        None
    }
}
