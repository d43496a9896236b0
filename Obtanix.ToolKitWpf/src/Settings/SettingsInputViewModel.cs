using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The settings a settings file lacks, for the user to enter (while a settings file is
    /// converted or associated): an editor control for each descriptor, writing into the file.
    /// InputComplete tells the owner the user has finished.
    /// </summary>
    public class SettingsInputViewModel : IDisposable
    {
        public SettingsInputViewModel(SettingsFile settings, IList<IParameterDescriptor> descriptors, PagesViewModel pagesViewModel,
            ParameterDocumentUserRegistry registry, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            SettingsFile = settings;
            PagesViewModel = pagesViewModel;
            SettingsEditorPanelViewModel = new SettingsEditorPanelViewModel(serviceProvider, settings, userInteraction);
            var controlDescriptorFactory = new GenericSettingsEditorControlDescriptorFactory(serviceProvider, settings, userInteraction, true);
            SettingsEditorPanelViewModel.SetDescriptors(descriptors
                .Select(controlDescriptorFactory.CreateControlDescriptor)
                .Where(controlDescriptor => controlDescriptor != null)
                .ToList());
        }

        /// <summary>
        /// Raised when the user has finished entering the settings.
        /// </summary>
        public event Action InputComplete;

        public SettingsFile SettingsFile { get; }

        /// <summary>
        /// The pages of the editor the input stands in; null when it stands in none.
        /// </summary>
        public PagesViewModel PagesViewModel { get; }

        public SettingsEditorPanelViewModel SettingsEditorPanelViewModel { get; }

        /// <summary>
        /// The user has finished entering the settings.
        /// </summary>
        public void FinishInput()
        {
            InputComplete?.Invoke();
        }

        public void Dispose()
        {
            SettingsEditorPanelViewModel.Dispose();
        }
    }
}
