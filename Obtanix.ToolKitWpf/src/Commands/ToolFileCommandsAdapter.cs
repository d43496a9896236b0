/*
 * Binds the tool file commands (new custom tool, new quick tool, save, save as and close) to the
 * file management service, which does all the work. The can-execute checks also ask that service:
 * New depends on whether a tool may be created, Save and Save As share one check, and Close needs
 * an open tool document. New Quick Tool is always enabled. As in the other adapters, bindings are
 * created lazily and added by the owner. Dispose removes them from the window, then disposes them.
 */
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Commands
{
    /// <summary>
    /// Connects the tool file commands (new custom tool, new quick tool, save, save as, close) to
    /// the file management service for the main window. Custom tools are made under a developer
    /// licence; the file management service decides what may be saved.
    /// </summary>
    public class ToolFileCommandsAdapter : BaseCommandsAdapter
    {
        /// <summary>
        /// Static so menus and key gestures can refer to it; the binding of each adapter handles it.
        /// </summary>
        public static RoutedCommand NewQuickTool = new RoutedCommand();

        private readonly FileManagementService _fileManagementService;
        /// <summary>
        /// Each field is filled on first access by its property below, so the same binding is
        /// added, removed and disposed.
        /// </summary>
        private RelayCommandBinding _newCommandBinding;
        private RelayCommandBinding _newQuickToolCommandBinding;
        private RelayCommandBinding _saveCommandBinding;
        private RelayCommandBinding _saveAsCommandBinding;
        private RelayCommandBinding _closeCommandBinding;

        public ToolFileCommandsAdapter(Window window, FileManagementService fileManagementService)
            : base(window)
        {
            _fileManagementService = fileManagementService;
        }

        public override void Dispose()
        {
            // The bindings are removed from the window first; disposing them through the
            // properties creates any that were never used.
            base.Dispose();
            NewCommandBinding.Dispose();
            NewQuickToolCommandBinding.Dispose();
            SaveCommandBinding.Dispose();
            SaveAsCommandBinding.Dispose();
            CloseCommandBinding.Dispose();
        }

        private RelayCommandBinding NewCommandBinding => _newCommandBinding ?? (_newCommandBinding = new RelayCommandBinding(ApplicationCommands.New, ExecuteNew, CanExecuteNew));

        private RelayCommandBinding NewQuickToolCommandBinding => _newQuickToolCommandBinding ?? (_newQuickToolCommandBinding = new RelayCommandBinding(NewQuickTool, ExecuteNewQuickTool, CanExecuteNewQuickTool));

        private RelayCommandBinding SaveCommandBinding => _saveCommandBinding ?? (_saveCommandBinding = new RelayCommandBinding(ApplicationCommands.Save, ExecuteSave, CanExecuteSave));

        /// <summary>
        /// Save As has its own handler but uses the same check as Save.
        /// </summary>
        private RelayCommandBinding SaveAsCommandBinding => _saveAsCommandBinding ?? (_saveAsCommandBinding = new RelayCommandBinding(ApplicationCommands.SaveAs, ExecuteSaveAs, CanExecuteSave));

        private RelayCommandBinding CloseCommandBinding => _closeCommandBinding ?? (_closeCommandBinding = new RelayCommandBinding(ApplicationCommands.Close, ExecuteClose, CanExecuteClose));

        internal override void AddCommandBindings()
        {
            AddCommandBinding(NewCommandBinding);
            AddCommandBinding(NewQuickToolCommandBinding);
            AddCommandBinding(SaveCommandBinding);
            AddCommandBinding(SaveAsCommandBinding);
            AddCommandBinding(CloseCommandBinding);
        }

        private bool CanExecuteNew(object parameter)
        {
            return _fileManagementService.CanCreateTool();
        }

        private void ExecuteNew(object parameter)
        {
            _fileManagementService.NewTool();
        }

        private bool CanExecuteNewQuickTool(object parameter)
        {
            // Not tied to any state, so the command is always enabled.
            return true;
        }

        private void ExecuteNewQuickTool(object parameter)
        {
            _fileManagementService.NewQuickTool();
        }

        private bool CanExecuteSave(object parameter)
        {
            return _fileManagementService.CanSaveTool();
        }

        private void ExecuteSave(object parameter)
        {
            _fileManagementService.SaveTool();
        }

        private void ExecuteSaveAs(object parameter)
        {
            _fileManagementService.SaveToolAs();
        }

        private bool CanExecuteClose(object parameter)
        {
            // Enabled whenever a tool document is open, whatever kind of tool it is.
            return _fileManagementService.ToolDocument != null;
        }

        private void ExecuteClose(object parameter)
        {
            _fileManagementService.CloseTool(true);
        }
    }
}
