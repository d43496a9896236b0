using System;
using Obtanix.ToolKit.Search;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The designer of a view while design mode is on: its selection, the design tools window and
    /// the keyboard commands it binds.
    /// </summary>
    public interface IDesignEnvironment : IComponentSelectionService, IDisposable
    {
        /// <summary>
        /// Shows the design tools window (tool explorer, components, validation).
        /// </summary>
        void ShowDesignToolsWindow(IToolDocumentProvider toolDocProvider, IServiceProvider serviceProvider);

        /// <summary>
        /// Designs the view from now on (the window of an editor that became active).
        /// </summary>
        void ChangeDesigningView(IUserInteraction userInteraction, BaseView view);

        /// <summary>
        /// The selected controls, each with the path to it.
        /// </summary>
        ToolGraphNodeSearchInfo[] GetCurrentSelection();

        /// <summary>
        /// Takes the designer's editing keys off the window while a text of the designer is edited.
        /// </summary>
        void RemoveKeyboardCommandBindings();

        void AddKeyboardCommandBindings();
    }
}
