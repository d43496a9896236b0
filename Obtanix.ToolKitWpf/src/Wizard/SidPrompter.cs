using System;
using Obtanix.ToolKitWpf.Wizard;

namespace Obtanix.Sid.Util
{
    /// <summary>
    /// Kept by a settings wizard step for the time the step runs: the services and the wizard
    /// frame through which the SID of a settings file is asked for. The step creates it and lets it
    /// go when it is disposed.
    /// </summary>
    public class SidPrompter : IDisposable
    {
        private IServiceProvider _serviceProvider;
        private IWizardUI _wizardUI;

        public SidPrompter(IServiceProvider serviceProvider, IWizardUI wizardUI)
        {
            _serviceProvider = serviceProvider;
            _wizardUI = wizardUI;
        }

        public void Dispose()
        {
            _serviceProvider = null;
            _wizardUI = null;
        }
    }
}
