using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Obtanix.Localize;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Asks which language the open tool is shown in: the languages are the default locale and
    /// those of the resource files beside the tool (LocalizationProvider.ResourceLocales), the
    /// current culture selected first. AssignSelectedLanguage makes the choice the current
    /// culture.
    /// </summary>
    public class LanguageSelectionViewModel : INotifyPropertyChanged
    {
        private CultureInfo _selectedLanguage;

        /// <summary>
        /// Needs the resources folder of the tool (LocalizationProvider.ResourceLocalesAvailable).
        /// </summary>
        public LanguageSelectionViewModel()
        {
            Languages = LocalizationProvider.ResourceLocales;
            _selectedLanguage = Languages.FirstOrDefault(language => language.Equals(LocalizationProvider.CurrentCulture)) ?? Languages.FirstOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo[] Languages { get; }

        public CultureInfo SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedLanguage)));
            }
        }

        /// <summary>
        /// The texts of the tool follow the chosen language from now on; with none chosen nothing
        /// changes.
        /// </summary>
        public void AssignSelectedLanguage()
        {
            if (SelectedLanguage != null)
            {
                LocalizationProvider.CurrentCulture = SelectedLanguage;
            }
        }
    }
}
