// Stand-in for ActiproSoftware.Windows.Themes.Generation.ThemeDefinition (not served): the settings of
// a generated theme, as 009's ThemeSwitcher fills them in.
using System.Windows.Media;

namespace ActiproSoftware.Windows.Themes.Generation
{
    public class ThemeDefinition
    {
        public ThemeDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public ThemeIntent Intent { get; set; }

        public ColorFamilyName PrimaryAccentColorFamilyName { get; set; }

        public ArrowKind ArrowKind { get; set; }

        public Color BaseColorBlue { get; set; }

        public int GrayMin { get; set; }

        public BorderContrastKind ContainerBorderContrastKind { get; set; }

        public BorderContrastKind ButtonBorderContrastKind { get; set; }

        public BorderContrastKind ListItemBorderContrastKind { get; set; }

        public BorderContrastKind PopupBorderContrastKind { get; set; }
    }
}
