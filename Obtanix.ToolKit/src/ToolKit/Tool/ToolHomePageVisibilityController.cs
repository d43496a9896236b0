/*
 * Reports whether the tool's home page container should be visible: subscribers to
 * PageContainerVisibilityChanged get the home page's Guid and the negation of HideHomePage. Each
 * new handler is called at once with the current state, and all handlers are called again whenever
 * the tool properties report a HideHomePage change. Dispose detaches from the tool properties and
 * drops every handler.
 */
using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Shows the tool's home page unless the tool properties hide it.
    /// </summary>
    public class ToolHomePageVisibilityController : IPageContainerVisibilityController
    {
        private readonly ToolDocument _toolDocument;
        private Action<Guid, bool> _pageContainerVisibilityChanged;

        public ToolHomePageVisibilityController(ToolDocument toolDocument)
        {
            _toolDocument = toolDocument;
            // This subscription keeps the controller attached to the tool properties until Dispose
            // removes it.
            _toolDocument.ToolProperties.PropertyChanged += ToolPropertiesChanged;
        }

        public event Action<Guid, bool> PageContainerVisibilityChanged
        {
            add
            {
                _pageContainerVisibilityChanged += value;
                // Only the handler being added is called here, so subscribers already attached are
                // not notified again.
                value(_toolDocument.ToolHomePage.Guid, !_toolDocument.HideHomePage);
            }
            remove { _pageContainerVisibilityChanged -= value; }
        }

        public void Dispose()
        {
            _toolDocument.ToolProperties.PropertyChanged -= ToolPropertiesChanged;
            _pageContainerVisibilityChanged = null;
        }

        private void ToolPropertiesChanged(string propertyName)
        {
            // ToolProperties passes the changed property's name, so any other property change is
            // ignored.
            if (propertyName == nameof(ToolProperties.HideHomePage))
            {
                _pageContainerVisibilityChanged?.Invoke(_toolDocument.ToolHomePage.Guid, !_toolDocument.HideHomePage);
            }
        }
    }
}
