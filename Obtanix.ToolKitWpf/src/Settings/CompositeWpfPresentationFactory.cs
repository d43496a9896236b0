using System;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Builds the views of a settings page (a settings editor panel, a settings wizard step): the
    /// page's controls and its composite settings, on the page view model the callback returns.
    /// </summary>
    public class CompositeWpfPresentationFactory : WpfPresentationFactory
    {
        public CompositeWpfPresentationFactory(Func<PageViewModel> getPageViewModel, IToolDocumentProvider toolDocumentProvider = null)
            : base(getPageViewModel, toolDocumentProvider, null)
        {
        }
    }
}
