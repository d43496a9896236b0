using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Makes the view of a settings view model (an editor window, a table editor dialog), owned
    /// by the given window. The application hands it in as a service.
    /// </summary>
    public interface ISettingsViewFactory
    {
        object GetView(object viewModel, object owner);

        /// <summary>
        /// The panel in which the user enters the settings of the descriptors (those a settings
        /// file lacks) into the file, e.g. as a step of a settings wizard; the registry hands the
        /// file's settings to the panel's controls.
        /// </summary>
        object GetSettingsInputView(SettingsFile settings, IList<IParameterDescriptor> descriptors, ParameterDocumentUserRegistry registry,
            IServiceProvider serviceProvider, IUserInteraction userInteraction);

        /// <summary>
        /// The window that shows the two values of a composite setting (an array, a lookup table,
        /// a logic manager or a structure) of two compared settings files side by side.
        /// </summary>
        IWindowView GetCompositeDifferencesView(CompositeValueDifference valueDifference, SettingsFile file1, string file1Name,
            SettingsFile file2, string file2Name, object owner);
    }
}
