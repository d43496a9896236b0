/*
 * Wires ten page- and item-editing routed commands of a window to a QuickToolService. Each command
 * gets a lazily built RelayCommandBinding, and that binding's CanExecute and Executed handlers
 * forward to a matching Can… check and action on the service. Cut, copy and paste are handled by a
 * separate RunModeCutCopyPaste helper, which is built in the constructor. The helper's bindings
 * are attached and detached through their own pair of methods, apart from the rest. Dispose runs
 * base teardown and disposes the helper, then detaches binding handlers and clears every binding
 * field.
 */
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.Commands
{
    internal class QuickToolCommandsAdapter : BaseCommandsAdapter
    {
        /// <summary>
        /// Static and shared by every adapter instance; WPF routes each command to the binding
        /// whose Command property is this same object.
        /// </summary>
        public static RoutedCommand InsertPageBefore = new RoutedCommand();
        public static RoutedCommand InsertPageAfter = new RoutedCommand();
        public static RoutedCommand MovePageUp = new RoutedCommand();
        public static RoutedCommand MovePageDown = new RoutedCommand();
        public static RoutedCommand DeletePage = new RoutedCommand();
        public static RoutedCommand AddDataGridPage = new RoutedCommand();
        public static RoutedCommand AddTrendChartPage = new RoutedCommand();
        public static RoutedCommand MoveItemsUp = new RoutedCommand();
        public static RoutedCommand MoveItemsDown = new RoutedCommand();
        public static RoutedCommand FlipLayout = new RoutedCommand();

        /// <summary>
        /// Kept only to build the cut/copy/paste helper; the base constructor receives the same
        /// window.
        /// </summary>
        private readonly Window _window;
        /// <summary>
        /// Every enablement check and every action of the bindings below calls this service; no
        /// command parameter is passed on to it.
        /// </summary>
        private readonly QuickToolService _quickToolServiceProvider;
        /// <summary>
        /// Owns its own cut/copy/paste bindings; created once per adapter and disposed along with
        /// it.
        /// </summary>
        private readonly RunModeCutCopyPaste _runModeCutCopyPaste;
        
        /// <summary>
        /// Backing fields for the lazy binding properties; each stays null until its property is
        /// first read, and Dispose resets them all to null.
        /// </summary>
        private RelayCommandBinding _insertPageBeforeCommandBinding;
        private RelayCommandBinding _insertPageAfterCommandBinding;
        private RelayCommandBinding _movePageUpCommandBinding;
        private RelayCommandBinding _movePageDownCommandBinding;
        private RelayCommandBinding _deletePageCommandBinding;
        private RelayCommandBinding _addDataGridPageCommandBinding;
        private RelayCommandBinding _addTrendChartPageCommandBinding;
        private RelayCommandBinding _moveItemsUpCommandBinding;
        private RelayCommandBinding _moveItemsDownCommandBinding;
        private RelayCommandBinding _flipLayoutCommandBinding;

        internal QuickToolCommandsAdapter(Window window, QuickToolService quickToolServiceProvider)
            : base(window)
        {
            _window = window;
            _quickToolServiceProvider = quickToolServiceProvider;
            // Built in the constructor, before any bindings exist, so
            // AddCutCopyPasteCommandBindings and RemoveCutCopyPasteCommandBindings can be called
            // at any point after construction.
            _runModeCutCopyPaste = new RunModeCutCopyPaste(_window, _quickToolServiceProvider);
        }

        public override void Dispose()
        {
            // Base teardown runs first, then the helper's, then the handlers of the individual
            // bindings are detached.
            base.Dispose();

            _runModeCutCopyPaste.Dispose();

            // These go through the properties, not the fields, so a binding that was never
            // requested is created here only to have its handlers removed.
            InsertPageBeforeCommandBinding.Dispose();
            InsertPageAfterCommandBinding.Dispose();
            DeletePageCommandBinding.Dispose();
            MovePageUpCommandBinding.Dispose();
            MovePageDownCommandBinding.Dispose();
            MoveItemsUpCommandBinding.Dispose();
            MoveItemsDownCommandBinding.Dispose();
            FlipLayoutCommandBinding.Dispose();

            // With the fields cleared, a later property read builds a fresh binding with attached
            // handlers instead of returning a detached one.
            _insertPageBeforeCommandBinding = null;
            _insertPageAfterCommandBinding = null;
            _movePageUpCommandBinding = null;
            _movePageDownCommandBinding = null;
            _deletePageCommandBinding = null;
            _addDataGridPageCommandBinding = null;
            _addTrendChartPageCommandBinding = null;
            _moveItemsUpCommandBinding = null;
            _moveItemsDownCommandBinding = null;
            _flipLayoutCommandBinding = null;
        }

        #region Command bindings
        /// <summary>
        /// Builds the binding on first read and pairs the InsertPageBefore command with its Execute
        /// and CanExecute methods; the nine properties below follow the same pattern for their own
        /// commands.
        /// </summary>
        private RelayCommandBinding InsertPageBeforeCommandBinding
        {
            get
            {
                if (_insertPageBeforeCommandBinding == null)
                {
                    _insertPageBeforeCommandBinding = new RelayCommandBinding(InsertPageBefore, ExecuteInsertPageBefore, CanExecuteInsertPageBefore);
                }
                return _insertPageBeforeCommandBinding;
            }
        }
        private RelayCommandBinding InsertPageAfterCommandBinding
        {
            get
            {
                if (_insertPageAfterCommandBinding == null)
                {
                    _insertPageAfterCommandBinding = new RelayCommandBinding(InsertPageAfter, ExecuteInsertPageAfter, CanExecuteInsertPageAfter);
                }
                return _insertPageAfterCommandBinding;
            }
        }
        private RelayCommandBinding MovePageUpCommandBinding
        {
            get
            {
                if (_movePageUpCommandBinding == null)
                {
                    _movePageUpCommandBinding = new RelayCommandBinding(MovePageUp, ExecuteMovePageUp, CanExecuteMovePageUp);
                }
                return _movePageUpCommandBinding;
            }
        }
        private RelayCommandBinding MovePageDownCommandBinding
        {
            get
            {
                if (_movePageDownCommandBinding == null)
                {
                    _movePageDownCommandBinding = new RelayCommandBinding(MovePageDown, ExecuteMovePageDown, CanExecuteMovePageDown);
                }
                return _movePageDownCommandBinding;
            }
        }
        private RelayCommandBinding DeletePageCommandBinding
        {
            get
            {
                if (_deletePageCommandBinding == null)
                {
                    _deletePageCommandBinding = new RelayCommandBinding(DeletePage, ExecuteDeletePage, CanExecuteDeletePage);
                }
                return _deletePageCommandBinding;
            }
        }
        private RelayCommandBinding AddDataGridPageCommandBinding
        {
            get
            {
                if (_addDataGridPageCommandBinding == null)
                {
                    _addDataGridPageCommandBinding = new RelayCommandBinding(AddDataGridPage, ExecuteAddDataGridPage, CanExecuteAddDataGridPage);
                }
                return _addDataGridPageCommandBinding;
            }
        }
        private RelayCommandBinding AddTrendChartPageCommandBinding
        {
            get
            {
                if (_addTrendChartPageCommandBinding == null)
                {
                    _addTrendChartPageCommandBinding = new RelayCommandBinding(AddTrendChartPage, ExecuteAddTrendChartPage, CanExecuteAddTrendChartPage);
                }
                return _addTrendChartPageCommandBinding;
            }
        }
        private RelayCommandBinding MoveItemsUpCommandBinding
        {
            get
            {
                if (_moveItemsUpCommandBinding == null)
                {
                    _moveItemsUpCommandBinding = new RelayCommandBinding(MoveItemsUp, ExecuteMoveItemsUp, CanExecuteMoveItemsUp);
                }
                return _moveItemsUpCommandBinding;
            }
        }
        private RelayCommandBinding MoveItemsDownCommandBinding
        {
            get
            {
                if (_moveItemsDownCommandBinding == null)
                {
                    _moveItemsDownCommandBinding = new RelayCommandBinding(MoveItemsDown, ExecuteMoveItemsDown, CanExecuteMoveItemsDown);
                }
                return _moveItemsDownCommandBinding;
            }
        }
        private RelayCommandBinding FlipLayoutCommandBinding
        {
            get
            {
                if (_flipLayoutCommandBinding == null)
                {
                    _flipLayoutCommandBinding = new RelayCommandBinding(FlipLayout, ExecuteFlipLayout, CanExecuteFlipLayout);
                }
                return _flipLayoutCommandBinding;
            }
        }

        /// <summary>
        /// Registers the page- and item-editing bindings through the base class; the cut/copy/paste
        /// bindings are kept out of this set and are switched on and off with the two methods
        /// below.
        /// </summary>
        internal override void AddCommandBindings()
        {
            AddCommandBinding(MovePageUpCommandBinding);
            AddCommandBinding(MovePageDownCommandBinding);
            AddCommandBinding(DeletePageCommandBinding);
            AddCommandBinding(AddDataGridPageCommandBinding);
            AddCommandBinding(AddTrendChartPageCommandBinding);
            AddCommandBinding(MoveItemsUpCommandBinding);
            AddCommandBinding(MoveItemsDownCommandBinding);
            AddCommandBinding(FlipLayoutCommandBinding);
        }

        /// <summary>
        /// Delegates to the helper, so its bindings can be attached and detached independently of
        /// the ones registered above.
        /// </summary>
        internal void AddCutCopyPasteCommandBindings()
        {
            _runModeCutCopyPaste.AddCommandBindings();
        }
        internal void RemoveCutCopyPasteCommandBindings()
        {
            _runModeCutCopyPaste.RemoveCommandBindings();
        }

        /// <summary>
        /// Returns false for every parameter, so this binding reports InsertPageBefore as disabled
        /// wherever it answers the query, and the paired action does nothing.
        /// </summary>
        private bool CanExecuteInsertPageBefore(object parameter)
        {
            return false;
        }
        private void ExecuteInsertPageBefore(object parameter)
        {
        }

        /// <summary>
        /// Same as InsertPageBefore: always false, with an empty action.
        /// </summary>
        private bool CanExecuteInsertPageAfter(object parameter)
        {
            return false;
        }
        private void ExecuteInsertPageAfter(object parameter)
        {
        }

        /// <summary>
        /// Enablement comes straight from the service, so a control's state is only as current as
        /// WPF's last CanExecute re-query.
        /// </summary>
        private bool CanExecuteMovePageUp(object parameter)
        {
            return _quickToolServiceProvider.CanMovePageUp();
        }
        private void ExecuteMovePageUp(object parameter)
        {
            _quickToolServiceProvider.MovePageUp();
        }

        /// <summary>
        /// The service decides whether a downward move is possible; the adapter passes no page or
        /// index of its own.
        /// </summary>
        private bool CanExecuteMovePageDown(object parameter)
        {
            return _quickToolServiceProvider.CanMovePageDown();
        }
        private void ExecuteMovePageDown(object parameter)
        {
            _quickToolServiceProvider.MovePageDown();
        }

        /// <summary>
        /// Deletion is allowed or refused entirely by the service's CanDeletePage answer.
        /// </summary>
        private bool CanExecuteDeletePage(object parameter)
        {
            return _quickToolServiceProvider.CanDeletePage();
        }
        private void ExecuteDeletePage(object parameter)
        {
            _quickToolServiceProvider.DeletePage();
        }

        /// <summary>
        /// Both add-page commands use the same CanAddPage check; only the action differs, with
        /// AddBlankPage here and AddTrendChartPage below.
        /// </summary>
        private bool CanExecuteAddDataGridPage(object parameter)
        {
            return _quickToolServiceProvider.CanAddPage();
        }
        private void ExecuteAddDataGridPage(object parameter)
        {
            _quickToolServiceProvider.AddBlankPage();
        }

        private bool CanExecuteAddTrendChartPage(object parameter)
        {
            return _quickToolServiceProvider.CanAddPage();
        }
        private void ExecuteAddTrendChartPage(object parameter)
        {
            _quickToolServiceProvider.AddTrendChartPage();
        }

        /// <summary>
        /// Item moves are checked and performed by the service; this adapter supplies no selection
        /// or parameter.
        /// </summary>
        private bool CanExecuteMoveItemsUp(object parameter)
        {
            return _quickToolServiceProvider.CanMoveItemsUp();
        }
        private void ExecuteMoveItemsUp(object parameter)
        {
            _quickToolServiceProvider.MoveItemsUp();
        }

        private bool CanExecuteMoveItemsDown(object parameter)
        {
            return _quickToolServiceProvider.CanMoveItemsDown();
        }
        private void ExecuteMoveItemsDown(object parameter)
        {
            _quickToolServiceProvider.MoveItemsDown();
        }

        /// <summary>
        /// Layout flipping is enabled and done by the service alone, like the other commands here.
        /// </summary>
        private bool CanExecuteFlipLayout(object parameter)
        {
            return _quickToolServiceProvider.CanFlipLayout();
        }
        private void ExecuteFlipLayout(object parameter)
        {
            _quickToolServiceProvider.FlipLayout();
        }
        #endregion
    }
}
