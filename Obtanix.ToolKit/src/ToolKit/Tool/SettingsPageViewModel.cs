using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The page shown by a settings editor or a settings wizard: the current page of its
    /// PagesViewModel, its controls bound to the settings of a settings file (or another parameter
    /// document). A file is not polled, so the controls read the values once.
    /// </summary>
    public class SettingsPageViewModel : PageViewModel
    {
        private IParameterDocument _parameterDocument;

        public SettingsPageViewModel(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(pagesViewModel, serviceProvider, userInteraction)
        {
            Initialize(new ParameterDocumentUserRegistry());
        }

        /// <summary>
        /// The controls show the settings of the document from now on.
        /// </summary>
        public void NotifyParametersAvailable(IParameterDocument parameterDocument)
        {
            if (_parameterDocument != null)
            {
                ParameterDocumentUnavailable(_parameterDocument);
            }
            _parameterDocument = parameterDocument;
            ParameterDocumentAvailable(parameterDocument);
        }

        public void ReloadPage()
        {
            ReloadContainerPage();
        }

        public override void Dispose()
        {
            if (_parameterDocument != null)
            {
                ParameterDocumentUnavailable(_parameterDocument);
                _parameterDocument = null;
            }
            base.Dispose();
        }

        protected override IParameterPollingGroupProvider CreatePollingGroupProvider()
        {
            return NullParameterPollingGroupProvider.Singleton;
        }
    }
}
