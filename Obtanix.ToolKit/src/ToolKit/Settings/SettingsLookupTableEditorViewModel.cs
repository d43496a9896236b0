using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The dialog that edits one array or lookup table of a settings file: the table's control
    /// (its view builds the control's view model with this registry and polling group), bound to
    /// the settings file as soon as the dialog opens.
    /// </summary>
    public class SettingsLookupTableEditorViewModel : IServiceProvider, IDisposable
    {
        private readonly IParameterPollingGroupProvider _pollingGroupProvider;

        public SettingsLookupTableEditorViewModel(IControlDescriptor controlDescriptor, IUserInteraction userInteraction, IParameterDescriptor parameterDescriptor,
            IParameterDocument parameterDocument, IParameterPollingGroupProvider pollingGroupProvider, IServiceProvider serviceProvider)
        {
            ControlDescriptor = controlDescriptor;
            UserInteraction = userInteraction;
            ParameterDescriptor = parameterDescriptor;
            ParameterDocument = parameterDocument;
            _pollingGroupProvider = pollingGroupProvider;
            ServiceProvider = serviceProvider;
            ParameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
            ParameterDocumentUserRegistry.ParametersAvailable(parameterDocument);
        }

        public string Title => ParameterDescriptor.Name.DisplayName;

        public IControlDescriptor ControlDescriptor { get; }

        public IParameterDescriptor ParameterDescriptor { get; }

        public IParameterDocument ParameterDocument { get; }

        public IUserInteraction UserInteraction { get; }

        public IServiceProvider ServiceProvider { get; }

        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; }

        public IParameterPollingGroupProvider PollingGroupProvider() => _pollingGroupProvider;

        public object GetService(Type serviceType) => ServiceProvider?.GetService(serviceType);

        public void Dispose()
        {
            ParameterDocumentUserRegistry.Dispose();
        }
    }
}
