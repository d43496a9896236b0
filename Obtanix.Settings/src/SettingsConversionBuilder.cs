/*
 * Picks a conversion library for a settings file and wraps it in a SettingsConversion. Build calls
 * FindLibrary. FindLibrary scans the folder's *.dll files in case-insensitive name order. In each
 * file it creates every exported concrete class that has a public parameterless constructor and
 * implements either library interface. It keeps the first one whose Specification equals the
 * target SID's and that accepts the original file's specification. When the folder is missing or
 * nothing fits, the conversion is given null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Obtanix.SettingsConversion;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// Finds the conversion library for a settings file: loads each *.dll of the conversion
    /// library folder and takes the first library whose Specification is the target SID's and
    /// that can convert from the file's specification.
    /// </summary>
    public class SettingsConversionBuilder : IDisposable
    {
        private readonly ISidDocument _targetSidDocument;
        private readonly SettingsFile _originalSettingsFile;
        private readonly ISettingsEditor _settingsEditor;
        private readonly string _conversionLibraryDirectory;

        public SettingsConversionBuilder(ISidDocument targetSidDocument, SettingsFile originalSettingsFile, ISettingsEditor settingsEditor, string conversionLibraryDirectory)
        {
            _targetSidDocument = targetSidDocument;
            _originalSettingsFile = originalSettingsFile;
            _settingsEditor = settingsEditor;
            _conversionLibraryDirectory = conversionLibraryDirectory;
        }

        public void Dispose()
        {
        }

        /// <summary>The conversion; it cannot convert when no library in the folder fits.</summary>
        public SettingsConversion Build()
        {
            return new SettingsConversion(FindLibrary(), _targetSidDocument, _originalSettingsFile, _settingsEditor);
        }

        private object FindLibrary()
        {
            if (!Directory.Exists(_conversionLibraryDirectory))
                return null;

            // Sorting with OrdinalIgnoreCase gives the same pick whatever order the file system
            // lists files in: if both A.dll and b.dll fit, A.dll wins.
            foreach (var path in Directory.GetFiles(_conversionLibraryDirectory, "*.dll").OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
            {
                // A file that cannot be loaded, or a type whose constructor or check throws, is
                // traced and the rest of that file is skipped. The next file is still tried.
                // Out-of-memory is not caught.
                try
                {
                    foreach (var type in Assembly.LoadFrom(path).GetExportedTypes().Where(IsLibraryType))
                    {
                        var library = Activator.CreateInstance(type);
                        if (Fits(library))
                            return library;
                    }
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException))
                {
                    Trace.WriteLine("Skipped settings conversion library " + path + ": " + ex.Message);
                }
            }
            return null;
        }

        private static bool IsLibraryType(Type type)
        {
            // Only types that Activator can build without arguments and that Fits can cast to one
            // of the two interfaces pass.
            return type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                && (typeof(ISettingsConversionLibrary1).IsAssignableFrom(type) || typeof(ISettingsConversionLibrary2).IsAssignableFrom(type));
        }

        private bool Fits(object library)
        {
            var sourceSpecification = _originalSettingsFile.SidSpecification;
            if (library is ISettingsConversionLibrary1 library1)
                return library1.Specification == _targetSidDocument.Specification && library1.CanConvertFrom(sourceSpecification);
            // IsLibraryType let only the two interfaces through, so a library that is not
            // ISettingsConversionLibrary1 is an ISettingsConversionLibrary2.
            var library2 = (ISettingsConversionLibrary2)library;
            return library2.Specification == _targetSidDocument.Specification && library2.CanConvertFrom(sourceSpecification);
        }
    }
}
