using System;
using System.Collections.Generic;

namespace Obtanix.ToolKitWpf.Views
{
    /// <summary>
    /// The application's colour theme and component theme, as ThemeSwitcher keeps them; registered as a
    /// service by MainViewModelBuilder.
    /// </summary>
    public interface IThemeSwitcher
    {
        event Action ThemeChanged;

        string CurrentTheme { get; set; }

        string CurrentComponentTheme { get; set; }

        ICollection<string> Themes { get; }

        ICollection<string> ComponentThemes { get; }
    }
}
