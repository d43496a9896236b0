using System.Collections.Generic;
using System.Globalization;
using Obtanix.LocalizationAddIn;

namespace Obtanix.Localize.Tests
{
    /// <summary>
    /// Test helper: the localization add-in that the tests copy into an add-in folder (as a copy of
    /// this test assembly). Indices are "name|default text"; German and French from a small table.
    /// Deliberately not IDisposable, as the interface allows.
    /// </summary>
    public class TranslatorAddIn : ILocalizationAddInLibrary1
    {
        private static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>
        {
            // default text: German, French
            { "On", new[] { "Ein", "Marche" } },
            { "Off", new[] { "Aus", "Arrêt" } },
            { "Other", new[] { "Andere", "Autre" } },
            { "Speed", new[] { "Drehzahl", "Vitesse" } },
            { "Overheat", new[] { "Überhitzung", "Surchauffe" } },
            { "Start the pump?", new[] { "Pumpe starten?", "Démarrer la pompe ?" } },
        };

        public CultureInfo[] Locales => new[]
        {
            CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("de-DE"), CultureInfo.GetCultureInfo("fr-FR")
        };

        public string GetLocalizationIndex(string[] parameterName, string defaultText)
            => string.Join(".", parameterName ?? new string[0]) + "|" + defaultText;

        public string LocalizedText(string localizationIndex, CultureInfo locale)
        {
            string text = localizationIndex.Substring(localizationIndex.IndexOf('|') + 1);
            if (!Table.TryGetValue(text, out var translations)) return null;
            if (locale.Name == "de-DE") return translations[0];
            if (locale.Name == "fr-FR") return translations[1];
            return null;
        }
    }
}
