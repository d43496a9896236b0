using System;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Provides a shared interface for any class which can provides all of the functionality within
    /// the <see cref="IValueDifference"/> interface and add the ability to view the parameter difference window.
    /// </summary>
    public interface ICompositeSettingsValueDifference : IValueDifference
    {
        #region Methods
        /// <summary>
        /// Shows the parameter difference window using the settings files generated from this composite.
        /// </summary>
        /// <param name="file1">First settings file.</param>
        /// <param name="file2">Second settings file.</param>
        void ShowParameterDifferenceWindow(SettingsFile file1, SettingsFile file2, String file1Name, String file2Name);
        #endregion
    }
}
