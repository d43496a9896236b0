// Stand-in for ActiproSoftware.Windows.Themes.ThemeManager (not served): 009's ThemeSwitcher registers
// two generated themes and switches CurrentTheme between them. The stand-in remembers the definitions
// and the current name; it builds no brushes or styles.
using System;
using System.Collections.Generic;
using ActiproSoftware.Windows.Themes.Generation;

namespace ActiproSoftware.Windows.Themes
{
    public static class ThemeManager
    {
        private static readonly Dictionary<string, ThemeDefinition> ThemeDefinitions = new Dictionary<string, ThemeDefinition>();

        public static string CurrentTheme { get; set; }

        public static void RegisterThemeDefinition(ThemeDefinition themeDefinition)
        {
            if (themeDefinition == null)
            {
                throw new ArgumentNullException(nameof(themeDefinition));
            }

            ThemeDefinitions[themeDefinition.Name] = themeDefinition;
        }
    }
}
