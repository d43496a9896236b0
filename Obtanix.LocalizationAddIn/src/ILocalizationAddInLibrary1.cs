using System.Globalization;

namespace Obtanix.LocalizationAddIn
{
    /// <summary>
    /// A localization add-in: a library in the add-in folder that hands out localization indices
    /// for default texts and gives the translation of an index for each locale it supports.
    /// The localization provider finds it in the DLL by this interface name and creates it with
    /// its parameterless constructor.
    /// </summary>
    public interface ILocalizationAddInLibrary1
    {
        /// <summary>The locales the add-in can translate into.</summary>
        CultureInfo[] Locales { get; }

        /// <summary>
        /// Gets or creates the index for a default text used under a segmented parameter name
        /// (null when the text belongs to no parameter); null when no index can be had.
        /// </summary>
        string GetLocalizationIndex(string[] parameterName, string defaultText);

        /// <summary>The translation of an index for a locale, or null when there is none.</summary>
        string LocalizedText(string localizationIndex, CultureInfo locale);
    }
}
