/*
 * Provides Undo and Redo routed commands for a window and points them at the change history of
 * whichever page the pages view model reports as current. The command bindings are created lazily
 * and registered through AddCommandBindings. Each command is enabled only while the current
 * history has entries in the matching direction. Failures during undo or redo are caught and shown
 * to the user instead of propagating.
 */
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKitWpf.Commands;


namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public class UndoRedo : BaseCommandsAdapter
    {
        /// <summary>
        /// These are static, so every instance binds the same two command objects.
        /// </summary>
        public static RoutedCommand Undo = new RoutedCommand();
        public static RoutedCommand Redo = new RoutedCommand();

        private readonly PagesViewModel _pagesViewModel;
        private ChangeHistory _currentChangeHistory;
        private RelayCommandBinding _undoCommandBinding;
        private RelayCommandBinding _redoCommandBinding;
        private IUserInteraction _userInteraction;

        public UndoRedo(Window window, PagesViewModel pagesViewModel, IUserInteraction userInteraction) : base(window)
        {
            _pagesViewModel = pagesViewModel;
            _userInteraction = userInteraction;
            _pagesViewModel.CurrentPageChanged += CurrentPageChanged;
            // Called once directly so the page already current at construction is tracked without
            // waiting for an event.
            CurrentPageChanged(_pagesViewModel.CurrentPage);
        }

        public override void Dispose()
        {
            _pagesViewModel.CurrentPageChanged -= CurrentPageChanged;
            base.Dispose();
        }

        public RelayCommandBinding UndoCommandBinding
        {
            get
            {
                if (_undoCommandBinding == null)
                {
                    _undoCommandBinding = new RelayCommandBinding(Undo, ExecuteUndo, CanExecuteUndo);
                }
                return _undoCommandBinding;
            }
        }
        public RelayCommandBinding RedoCommandBinding
        {
            get
            {
                if (_redoCommandBinding == null)
                {
                    _redoCommandBinding = new RelayCommandBinding(Redo, ExecuteRedo, CanExecuteRedo);
                }
                return _redoCommandBinding;
            }
        }

        private bool CanExecuteUndo(object parameter)
        {
            // Disabled when there is no current page or the page's undo list is empty.
            return _currentChangeHistory != null && _currentChangeHistory.UndoHistory.Length != 0;
        }
        private void ExecuteUndo(object parameter)
        {
            try
            {
                _currentChangeHistory.Undo();
            }
            catch (System.Exception error)
            {
                // The exception is not rethrown; the user sees a message and command routing
                // carries on.
                ShowError(error);
            }
        }
        private bool CanExecuteRedo(object parameter)
        {
            return _currentChangeHistory != null && _currentChangeHistory.RedoHistory.Length != 0;
        }
        private void ExecuteRedo(object parameter)
        {
            try
            {
                _currentChangeHistory.Redo();
            }
            catch (System.Exception error)
            {
                ShowError(error);
            }
        }

        internal override void AddCommandBindings()
        {
            AddCommandBinding(UndoCommandBinding);
            AddCommandBinding(RedoCommandBinding);
        }

        private void CurrentPageChanged(Page page)
        {
            // With no current page, both commands report that they cannot execute.
            if (page == null)
            {
                _currentChangeHistory = null;
                return;
            }
            _currentChangeHistory = page.ChangeHistory;
        }
        private void ShowError(System.Exception e)
        {
            var undoRedoException = e as UndoRedoException;
            // Only an UndoRedoException carries an operation name; any other exception is reported
            // as "Unknown Action" together with its message.
            var operationName = undoRedoException != null ? undoRedoException.OperationName : "Unknown Action";
            _userInteraction.InformUser("", "Unable to execute action:\n\n" + operationName + "\n\nError: " + e.Message);
        }
    }
}
