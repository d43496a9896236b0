/*
 * Keeps two named tables of resource dictionary URIs, one for application colour themes and one
 * for component styles, and switches by swapping the matching entry in the application's merged
 * dictionaries in place. The constructor fills both tables with absolute pack URIs, registers two
 * Actipro theme definitions, then applies the custom-tool component theme and an initial colour
 * theme. Setting CurrentTheme also picks the dark or light Actipro theme and raises ThemeChanged;
 * setting CurrentComponentTheme raises nothing. Both setters ignore unknown names and need a
 * matching dictionary already merged into the application resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Views
{
    /*
     * This class manages the ToolKit theme context. Current themes and corresponding resource dictionaries 
     * uri are kept up then switching theme is just a simple dictionary set on the runtime context of the application.
     * Each resource uri specifies the full path of MergedDictionary.Source (ie RecourceDictionary.Source) 
     * and is critical to ensure the correct reference from the View. Bug exists where just file name if 
     * specified was not sufficient for the parser to pick up the specific resource dictionary. 
     *
     * Ctor is always called with an initial theme specified by the user or user's preference from previous 
     * session which is saved via properties using the Tool's internal settings.
     */
    internal class ThemeSwitcher : IThemeSwitcher
    {
        /// <summary>
        /// Keys of the component theme table, visible within the assembly for callers of
        /// CurrentComponentTheme.
        /// </summary>
        internal const string CustomToolComponentsThemeName = "CustomToolTheme";
        internal const string QuickToolComponentsThemeName = "QuickToolTheme";
        /// <summary>
        /// These relative paths are both prefixed to build the pack URIs and matched with Contains
        /// to find the merged dictionary to replace, so each must stay a substring of the Source it
        /// produces.
        /// </summary>
        private const string CustomToolComponentsResourceDictionaryUriPath = "ToolKitWin;component/Resources/ComponentStyles.xaml";
        private const string QuickToolComponentsResourceDictionaryUriPath = "ToolKitWin;component/Resources/MetroComponentStyles.xaml";
        private const string LightGreyThemeResourceDictionaryUriPath = "ToolKitWin;component/Resources/Themes/LightGreyThemeColors.xaml";
        private const string ColorfulThemeResourceDictionaryUriPath = "ToolKitWin;component/Resources/Themes/ColorfulThemeColors.xaml";
        private const string DarkGreyThemeResourceDictionaryUriPath = "ToolKitWin;component/Resources/Themes/DarkGreyThemeColors.xaml";

        /// <summary>
        /// Display names used as keys of the colour theme table and returned by Themes; only the
        /// Dark Grey name selects the dark Actipro theme.
        /// </summary>
        private const string LightGreyThemeName = "Light Grey";
        private const string ColorfulThemeName = "Colorful";
        private const string DarkGreyThemeName = "Dark Grey";
        /// <summary>
        /// Names under which the two Actipro theme definitions are registered and later selected by
        /// the CurrentTheme setter.
        /// </summary>
        private const string CustomDarkThemeName = "CustomMetroDark";
        private const string CustomLightThemeName = "CustomMetroLight";

        /// <summary>
        /// Shared base blue for both registered Actipro themes.
        /// </summary>
        private readonly Color CustomBaseBlueColor = Color.FromArgb(0xFF, 0x53, 0x85, 0xCC);

        /// <summary>
        /// Theme name to absolute pack URI; the keys of these two tables decide which names the
        /// setters accept.
        /// </summary>
        private IDictionary<string, Uri> _themes = new Dictionary<string, Uri>();
        private IDictionary<string, Uri> _componentThemes = new Dictionary<string, Uri>();

        /// <summary>
        /// Updated only after a successful swap, so it stays as it was, null before the first swap,
        /// when an unknown name is set.
        /// </summary>
        private string _currentTheme;
        private string _currentComponentTheme;

        /// <summary>
        /// Raised after each successful CurrentTheme change, once the new resources are merged.
        /// </summary>
        public event Action ThemeChanged;

        /// <summary>
        /// Each URI is the application pack scheme root followed by one of the relative paths
        /// above, created as an absolute URI.
        /// </summary>
        public ThemeSwitcher(string initialTheme)
        {
            // theming for the main component views
            _componentThemes.Add(CustomToolComponentsThemeName, new Uri(string.Format("pack://application:,,,/{0}", CustomToolComponentsResourceDictionaryUriPath), UriKind.Absolute));
            _componentThemes.Add(QuickToolComponentsThemeName, new Uri(string.Format("pack://application:,,,/{0}", QuickToolComponentsResourceDictionaryUriPath), UriKind.Absolute));

            // theming for the application
            _themes.Add(LightGreyThemeName, new Uri(string.Format("pack://application:,,,/{0}", LightGreyThemeResourceDictionaryUriPath), UriKind.Absolute));
            _themes.Add(ColorfulThemeName, new Uri(string.Format("pack://application:,,,/{0}", ColorfulThemeResourceDictionaryUriPath), UriKind.Absolute));
            _themes.Add(DarkGreyThemeName, new Uri(string.Format("pack://application:,,,/{0}", DarkGreyThemeResourceDictionaryUriPath), UriKind.Absolute));

            // Register custom Actipro themes for single colored controls.
            ActiproSoftware.Windows.Themes.ThemeManager.RegisterThemeDefinition(new ActiproSoftware.Windows.Themes.Generation.ThemeDefinition(CustomDarkThemeName)
            {
                Intent = ActiproSoftware.Windows.Themes.Generation.ThemeIntent.Dark,
                PrimaryAccentColorFamilyName = ActiproSoftware.Windows.Themes.Generation.ColorFamilyName.LightBlue,
                ArrowKind = ActiproSoftware.Windows.Themes.Generation.ArrowKind.Arrow,
                BaseColorBlue = CustomBaseBlueColor,
                GrayMin = 45,
                ContainerBorderContrastKind = ActiproSoftware.Windows.Themes.Generation.BorderContrastKind.None,
                ButtonBorderContrastKind = ActiproSoftware.Windows.Themes.Generation.BorderContrastKind.None,
                ListItemBorderContrastKind = ActiproSoftware.Windows.Themes.Generation.BorderContrastKind.None,
                PopupBorderContrastKind = ActiproSoftware.Windows.Themes.Generation.BorderContrastKind.None,
            });

            // The light definition sets no gray minimum or border contrast kinds, so the library's
            // own values for those apply, unlike the dark definition.
            ActiproSoftware.Windows.Themes.ThemeManager.RegisterThemeDefinition(new ActiproSoftware.Windows.Themes.Generation.ThemeDefinition(CustomLightThemeName)
            {
                Intent = ActiproSoftware.Windows.Themes.Generation.ThemeIntent.Light,
                PrimaryAccentColorFamilyName = ActiproSoftware.Windows.Themes.Generation.ColorFamilyName.LightBlue,
                ArrowKind = ActiproSoftware.Windows.Themes.Generation.ArrowKind.Arrow,
                BaseColorBlue = CustomBaseBlueColor
            });

            // Applied before the colour theme; like it, this needs one matching dictionary already
            // merged into the application resources or First throws.
            CurrentComponentTheme = CustomToolComponentsThemeName;
            // A null or empty initialTheme falls back to Colorful; otherwise the ColorTheme stored
            // in the application properties is applied, and a name not in the table leaves the
            // theme unset.
            CurrentTheme = string.IsNullOrEmpty(initialTheme) ? ColorfulThemeName : WpfApplicationProperties.Singleton.ColorTheme;
            
        }

        public string CurrentTheme
        {
            get { return _currentTheme; }
            set
            {
                // The default string comparer is case-sensitive, so a name differing only in case
                // is ignored, and ThemeChanged is not raised; a null name throws from ContainsKey.
                if (!_themes.ContainsKey(value))
                {
                    return;
                }

                // Assigning Source loads the dictionary from its pack URI.
                var resourceDictionary = new ResourceDictionary();
                resourceDictionary.Source = _themes[value];

                // Set Actipro theme based on colored resource dictionary.
                ActiproSoftware.Windows.Themes.ThemeManager.CurrentTheme = value == DarkGreyThemeName ? CustomDarkThemeName : CustomLightThemeName;

                // Finds the merged dictionary whose Source contains any of the three colour theme
                // paths; First throws InvalidOperationException if none is merged, and only the
                // first match is replaced if several are.
                int index = Application.Current.Resources.MergedDictionaries.IndexOf(Application.Current.Resources.MergedDictionaries
                    .First(mergedDictionary => mergedDictionary.Source != null
                                        && (mergedDictionary.Source.ToString().Contains(LightGreyThemeResourceDictionaryUriPath)
                                        || mergedDictionary.Source.ToString().Contains(ColorfulThemeResourceDictionaryUriPath)
                                        || mergedDictionary.Source.ToString().Contains(DarkGreyThemeResourceDictionaryUriPath))));

                // Replacing at the same index rather than appending keeps the theme's place among
                // the merged dictionaries, so its lookup precedence relative to the others stays
                // unchanged.
                Application.Current.Resources.MergedDictionaries.RemoveAt(index);
                Application.Current.Resources.MergedDictionaries.Insert(index, resourceDictionary);
                // Stored only after the swap, so a failed lookup leaves the previous name in
                // place.
                _currentTheme = value;

                if (ThemeChanged != null)
                    ThemeChanged();
            }
        }

        public string CurrentComponentTheme
        {
            get { return _currentComponentTheme; }
            set
            {
                // Unknown names are ignored here too, and nothing is raised on success.
                if (!_componentThemes.ContainsKey(value))
                {
                    return;
                }

                var resourceDictionary = new ResourceDictionary();
                resourceDictionary.Source = _componentThemes[value];

                // Matches either component style path, so switching from Custom to Quick finds and
                // replaces the Custom dictionary, and the reverse.
                int index = Application.Current.Resources.MergedDictionaries.IndexOf(Application.Current.Resources.MergedDictionaries
                    .First(mergedDictionary => mergedDictionary.Source != null 
                                                && (mergedDictionary.Source.ToString().Contains(CustomToolComponentsResourceDictionaryUriPath)
                                                || mergedDictionary.Source.ToString().Contains(QuickToolComponentsResourceDictionaryUriPath))));

                Application.Current.Resources.MergedDictionaries.RemoveAt(index);
                Application.Current.Resources.MergedDictionaries.Insert(index, resourceDictionary);
                _currentComponentTheme = value;
            }
        }

        public ICollection<string> Themes
        {
            get
            {
                // Returns the table's key collection: the three colour theme names.
                return _themes.Keys;
            }
        }

        public ICollection<string> ComponentThemes
        {
            get
            {
                // Returns the component table's keys: the custom and quick component theme names.
                return _componentThemes.Keys;
            }
        }
    }
}
