using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;
using System.Reflection;
using Obtanix.LocalizationAddIn;
using Obtanix.Utility;

namespace Obtanix.Localize
{
    /// <summary>
    /// Keeps one process-wide localization state. Translations come from a ResourceSet loaded from
    /// "&lt;ResourcesFolder&gt;/&lt;culture name&gt;.resources". The default locale has no file, so
    /// callers always get their own default text for it.
    /// </summary>
    public static class LocalizationProvider
    {
        #region Static Data
        
        /// <summary>
        /// The default locale never gets a resource file. Its text always comes from the
        /// defaultText arguments passed by callers.
        /// </summary>
        private static CultureInfo _defaultLocale = CultureInfo.GetCultureInfo("en-US");
        private static CultureInfo _currentCulture = CultureInfo.GetCultureInfo("en-US");
        private static ILocalizationAddInLibrary1 _localizationAddIn;
        private const string ResourceFileExtension = ".resources";
        private static DirectoryInfo _resourcesFolder;
        private static string _localizationAddInFolderPath;
        private static ResourceSet _resourceSet;

        #endregion
        #region Static methods

        /// <summary>
        /// Clears out any existing localization tables, disposes of any existing localization add in.
        /// This would be a power on reset to the default state with no localization
        /// </summary>
        public static void Clear()
        {
            DisposeLocalizationAddIn();
            _resourcesFolder = null;
            _resourceSet?.Close();
            _resourceSet = null;
        }

        /// <summary>
        /// Sets or gets the current culture
        /// </summary>
        public static CultureInfo CurrentCulture 
        {
            get { return _currentCulture; }
            set
            {
                // Setting the same culture again returns early, so the file is not reloaded and no
                // event is raised. A null value is stored as the default locale.
                if (_currentCulture != null && _currentCulture.Equals(value))
                {
                    return;
                }
                if (value == null)
                {
                    _currentCulture = _defaultLocale;
                }
                else
                {
                    _currentCulture = value;
                }
                // The resource set is reloaded before the event is raised, so handlers that call
                // LocalizedText already get the new culture's text.
                UpdateResourceSet();

                if (CurrentCultureChanged != null)
                {
                    CurrentCultureChanged(_currentCulture);
                }
            }
        }

        /// <summary>
        /// Returns true if a localization add in has been assigned
        /// </summary>
        public static bool AddInAssigned
        {
            get { return _localizationAddIn != null; }
        }

        /// <summary>
        /// Returns true if a valid folder has been assigned as the resources folder
        /// </summary>
        public static bool ResourceLocalesAvailable
        {
            // DirectoryInfo.Exists is cached until Refresh is called, which is why
            // CreateLocalizations refreshes after recreating the folder.
            get { return _resourcesFolder != null && _resourcesFolder.Exists; }
        }

        /// <summary>
        /// Sets or gets the folder containing localization resources
        /// </summary>
        public static DirectoryInfo ResourcesFolder 
        {
            get { return _resourcesFolder; }
            set { _resourcesFolder = value; }
        }

        /// <summary>
        /// Gets the locales supported by a localization add in 
        /// </summary>
        public static CultureInfo[] AddInLocales
        {
            get
            {
                if (_localizationAddIn == null)
                {
                    return null;
                }
                return _localizationAddIn.Locales;
            }
        }

        /// <summary>
        /// Gets the locales that are supported by the resource files in the resources folder
        /// </summary>
        public static CultureInfo[] ResourceLocales
        {
            get
            {
                // Requires ResourcesFolder to be set. The default locale is always listed first,
                // even without a file. For example "de-DE.resources" yields de-DE, and file names
                // that are not culture names throw and are skipped.
                string[] fileNames = Directory.GetFiles(_resourcesFolder.FullName, "*" + ResourceFileExtension);
                List<CultureInfo> locales = new List<CultureInfo>() { _defaultLocale };
                foreach (string fileName in fileNames)
                {
                    try
                    {
                        CultureInfo locale = new CultureInfo(Path.GetFileNameWithoutExtension(fileName));
                        if (locale != null)
                        {
                            locales.Add(locale);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return locales.ToArray();
            }
        }

        /// <summary> Updates the resource set to match the current culture </summary> 
        public static void UpdateResourceSet()
        {
            // A null or default culture, a missing folder (the path is null) and a missing file
            // all leave no set. LocalizedText then returns the caller's default text.
            if (_resourceSet != null)
            {
                _resourceSet.Close();
                _resourceSet = null;
            }
            if (_currentCulture == null || _currentCulture.Equals(_defaultLocale))
            {
                _resourceSet = null;
            }
            else
            {
                string resourceFile = ResourceFilePath(_currentCulture);
                if (!File.Exists(resourceFile))
                {
                    _resourceSet = null;
                }
                else
                {
                    _resourceSet = new ResourceSet(resourceFile);
                }
            }
        }
        
        /// <summary>
        /// Retrieves a localized string for the current culture
        /// </summary>
        /// <param name="index">The index to retrieve the localized string for</param>
        /// <param name="defaultText">Text to return if no localization exists, or culture is default</param>
        /// <returns>The localized text, or the defaultText if no localization exists</returns>
        public static string LocalizedText(string index, string defaultText)
        {
            // A null index means no key was ever assigned, so the caller's text is used.
            if (_resourceSet == null || index == null)
            {
                return defaultText;
            }
            object localizedObject = _resourceSet.GetObject(index);
            if (localizedObject != null)
            {
                // Files written by CreateLocalizations hold only string values, so this cast holds
                // for them.
                return (string)localizedObject;
            }
            return defaultText;
        }

        /// <summary>
        /// Gets or creates the localization index associated with a string composed from a segmented parameter name,
        /// and resource vale.
        /// </summary>
        /// <param name="parameterName">The parameter name to use</param>
        /// <param name="defaultText">The string resource value to use for the default locale</param>
        /// <returns>
        /// The localization index, or null if not index was associated and creation of a new index
        /// was not possible.
        /// </returns>
        public static string GetLocalizationIndex(string[] parameterName, string defaultText)
        {
            // Requires an assigned add-in; AddInAssigned must be true. The result may be null.
            return _localizationAddIn.GetLocalizationIndex(parameterName, defaultText);
        }

        /// <summary>
        /// Creates the locale resource files in the resource folder, containing localized values for the given indices.
        /// Handles removing existing resource folder, and reseting current localization resource set
        /// </summary>
        /// <param name="localizationIndices"></param>
        public static void CreateLocalizations(IEnumerable<string> localizationIndices)
        {
            // The open set is closed first because the folder holding its file is deleted and
            // rewritten below.
            if (_resourceSet != null)
            {
                _resourceSet.Close();
                _resourceSet = null;
            }

            // The whole folder is removed recursively, so any other files in it are lost. Requires
            // ResourcesFolder and an add-in to be set, because AddInLocales is null without one.
            if (_resourcesFolder.Exists)
            {
                _resourcesFolder.Delete(true);
            }
            _resourcesFolder.Create();

            // One file per add-in locale except the default. For example en-US, de-DE and fr-FR
            // give de-DE.resources and fr-FR.resources.
            foreach (CultureInfo locale in AddInLocales)
            {
                if (locale.Equals(_defaultLocale))
                {
                    continue;  // no localizations needed
                }

                // The file is produced when the writer is disposed at the end of this block.
                using (IResourceWriter writer = new ResourceWriter(ResourceFilePath(locale)))
                {
                    // The keys are enumerated once per locale, so the sequence must be
                    // re-enumerable. ResourceWriter throws on a duplicate name, so keys must be
                    // distinct. Null or untranslated keys are skipped and fall back to default
                    // text.
                    foreach (string localizationIndex in localizationIndices)
                    {
                        if (localizationIndex == null)
                        {
                            continue;
                        }
                        string localizedResource = _localizationAddIn.LocalizedText(localizationIndex, locale);
                        if (localizedResource == null)
                        {
                            continue;
                        }
                        writer.AddResource(localizationIndex, localizedResource);
                    } // end foreach id to add
                }
            }
            // Refresh updates the cached Exists state, then the current culture is reloaded from
            // the new files.
            _resourcesFolder.Refresh();
            UpdateResourceSet();
        }

        /// <summary>
        /// Clears out any existing localization add in, creates a new localization add in from file name,
        /// Also fires an event notifying that the localization add in has been changed
        /// </summary>
        /// <param name="localizationAddInName"></param>
        public static void CreateLocalizationAddIn(string localizationAddInName)
        {
            // The old add-in is disposed even for an empty name. The event then reports false.
            // LoadLibrary returns null on failure, so a non-empty name can still leave no add-in.
            DisposeLocalizationAddIn();
            if (!string.IsNullOrEmpty(localizationAddInName))
            {
                // LocalizationAddInFolderPath must be set. Callers pass a bare file name, as
                // returned by GetAvailableAddInNames.
                _localizationAddIn = LoadLibrary(_localizationAddInFolderPath + Path.DirectorySeparatorChar + localizationAddInName);
            }
            if (LocalizationAddInChanged != null)
            {
                LocalizationAddInChanged(AddInAssigned);
            }
        }

        /// <summary>
        /// Disposed of the current localization add in if there is one
        /// </summary>
        public static void DisposeLocalizationAddIn()
        {
            // An add-in that implements IDisposable is disposed; any other is just released.
            if (_localizationAddIn != null)
            {
                (_localizationAddIn as IDisposable)?.Dispose();
                _localizationAddIn = null;
            }
        }

        /// <summary>
        /// Sets or gets the folder containing localization add in files
        /// </summary>
        public static string LocalizationAddInFolderPath
        {
            get { return _localizationAddInFolderPath; }
            set { _localizationAddInFolderPath = value; }
        }

        /// <summary>
        /// Returns a list of file names in the localization add in folder that contain code that 
        /// implements the ILocalizationAddInLibrary1 interface
        /// </summary>
        public static string[] GetAvailableAddInNames()
        {
            List<string> fileNames = new List<string>();
            // Each DLL is loaded and instantiated just to test whether it provides the interface.
            foreach (string fileName in Directory.GetFiles(_localizationAddInFolderPath, "*.dll"))
            {
                if (LoadLibrary(fileName) != null)
                {
                    // Only the file name is kept, because CreateLocalizationAddIn prepends the
                    // folder path itself.
                    fileNames.Add(fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1));
                }
            }
            return fileNames.ToArray();
        }

        #endregion
        #region Helper Functions

        /// <summary>
        /// Gets the name of the resource file for a culture and the current resource folder
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        private static string ResourceFilePath(CultureInfo culture)
        {
            if (_resourcesFolder == null)
            {
                return null;
            }
            // For example, folder "Res" and culture de-DE give "Res/de-DE.resources" (using the
            // platform separator).
            return _resourcesFolder.FullName + Path.DirectorySeparatorChar + culture.Name + ResourceFileExtension;
        }

        /// <summary>
        /// Uses reflection to load a library from a dll file, that contains code that implements the
        /// ILocalizationAddInLibrary1 interface
        /// </summary>
        /// <param name="localizationAddInFileName"></param>
        /// <returns>a reference to a valid instance of ILocalizationAddInLibrary1, or NULL if unable to load</returns>
        private static ILocalizationAddInLibrary1 LoadLibrary(string localizationAddInFileName)
        {
            try
            {
                // Any load, type or construction failure is traced and reported as null rather
                // than thrown.
                if (!File.Exists(localizationAddInFileName))
                {
                    return null;
                }
                Assembly localAssembly = Assembly.LoadFile(localizationAddInFileName);
                // The first type whose interface name matches wins. The "as" cast yields null if
                // that interface is not this assembly's ILocalizationAddInLibrary1.
                foreach (Type t in localAssembly.GetTypes())
                {
                    if (t.GetInterface("ILocalizationAddInLibrary1") != null)
                    {
                        return localAssembly.CreateInstance(t.FullName) as ILocalizationAddInLibrary1;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            return null;
        }

        #endregion
        #region events
        
        /// <summary>A static event that is raised when the current culture has been changed</summary>
        public static event Action<CultureInfo> CurrentCultureChanged;

        /// <summary>A static event that is raised when the localization add in has been changed</summary>
        public static event Action<bool> LocalizationAddInChanged;
        #endregion
    }
}
