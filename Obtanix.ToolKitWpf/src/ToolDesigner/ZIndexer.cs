/*
 * Adds four z-order routed commands (bring to front, bring forward, send to back, send backward)
 * for the primary selection of one SelectionService. Each command forwards to the parent designer
 * of the primary selection's designer. Enablement looks at the selection's index among its
 * parent's children: index 0 counts as the front and the last index as the back. Selection changes
 * and executed commands ask WPF to requery CanExecute so that command states follow.
 */
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Commands;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    internal class ZIndexer : BaseCommandsAdapter
    {
        public static RoutedCommand BringToFront = new RoutedCommand();
        public static RoutedCommand BringForward = new RoutedCommand();
        public static RoutedCommand SendToBack = new RoutedCommand();
        public static RoutedCommand SendBackward = new RoutedCommand();

        private readonly SelectionService _selectionService;
        private RelayCommandBinding _bringForwardCommandBinding;
        private RelayCommandBinding _bringToFrontCommandBinding;
        private RelayCommandBinding _sendBackwardCommandBinding;
        private RelayCommandBinding _sendToBackCommandBinding;

        internal ZIndexer(Window window, SelectionService selectionService) : base(window)
        {
            _selectionService = selectionService;
            // Subscribed so that a new selection re-evaluates which z-order commands are enabled;
            // Dispose removes the handler.
            _selectionService.SelectionChanged += SelectionChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _selectionService.SelectionChanged -= SelectionChanged;

            // The getters create a binding when none exists yet, so each of these calls has an
            // object to dispose.
            BringForwardCommandBinding.Dispose();
            BringToFrontCommandBinding.Dispose();
            SendBackwardCommandBinding.Dispose();
            SendToBackCommandBinding.Dispose();

            _bringForwardCommandBinding = null;
            _bringToFrontCommandBinding = null;
            _sendBackwardCommandBinding = null;
            _sendToBackCommandBinding = null;
        }

        private RelayCommandBinding BringForwardCommandBinding
        {
            get
            {
                if (_bringForwardCommandBinding == null)
                {
                    // Bring forward shares its enablement check with bring to front: both are
                    // available whenever the selection is not already at index 0.
                    _bringForwardCommandBinding = new RelayCommandBinding(BringForward, ExecuteBringForward, CanExecuteBringToFront);
                }
                return _bringForwardCommandBinding;
            }
        }
        private RelayCommandBinding BringToFrontCommandBinding
        {
            get
            {
                if (_bringToFrontCommandBinding == null)
                {
                    _bringToFrontCommandBinding = new RelayCommandBinding(BringToFront, ExecuteBringToFront, CanExecuteBringToFront);
                }
                return _bringToFrontCommandBinding;
            }
        }
        private RelayCommandBinding SendBackwardCommandBinding
        {
            get
            {
                if (_sendBackwardCommandBinding == null)
                {
                    // Send backward uses the send-to-back check, so it is enabled whenever the
                    // selection is not the last child.
                    _sendBackwardCommandBinding = new RelayCommandBinding(SendBackward, ExecuteSendBackward, CanExecuteSendToBack);
                }
                return _sendBackwardCommandBinding;
            }
        }
        private RelayCommandBinding SendToBackCommandBinding
        {
            get
            {
                if (_sendToBackCommandBinding == null)
                {
                    _sendToBackCommandBinding = new RelayCommandBinding(SendToBack, ExecuteSendToBack, CanExecuteSendToBack);
                }
                return _sendToBackCommandBinding;
            }
        }

        internal override void AddCommandBindings()
        {
            AddCommandBinding(BringToFrontCommandBinding);
            AddCommandBinding(BringForwardCommandBinding);
            AddCommandBinding(SendToBackCommandBinding);
            AddCommandBinding(SendBackwardCommandBinding);
        }

        private void ExecuteSendBackward(object parameter)
        {
            _selectionService.PrimarySelectionDesigner.ParentDesigner.SendBackward();
            // Requerying after the move lets the CanExecute checks see the selection's new
            // position.
            CommandManager.InvalidateRequerySuggested();
        }
        private bool CanExecuteSendToBack(object parameter)
        {
            // The command is disabled when there is no primary selection or no parent node.
            if (_selectionService.PrimarySelection == null)
            {
                return false;
            }
            var node = _selectionService.GetParent(_selectionService.PrimarySelection);
            if (node == null)
            {
                return false;
            }
            // For a parent with three children at indices 0, 1 and 2, a selection at index 2 is
            // already at the back and the command is disabled; at 0 or 1 it is enabled.
            return node.IndexOf(_selectionService.PrimarySelection) != (node.Children.Count - 1);
        }
        private void ExecuteSendToBack(object parameter)
        {
            CommandManager.InvalidateRequerySuggested();
            _selectionService.PrimarySelectionDesigner.ParentDesigner.SendToBack();
        }

        private void ExecuteBringForward(object parameter)
        {
            _selectionService.PrimarySelectionDesigner.ParentDesigner.BringForward();
            CommandManager.InvalidateRequerySuggested();
        }
        private bool CanExecuteBringToFront(object parameter)
        {
            if (_selectionService.PrimarySelection == null)
            {
                return false;
            }
            var node = _selectionService.GetParent(_selectionService.PrimarySelection);
            if (node == null)
            {
                return false;
            }
            // Index 0 is the front: with children at 0, 1 and 2, only a selection at 1 or 2 can
            // move toward the front.
            return node.IndexOf(_selectionService.PrimarySelection) != 0;
        }
        private void ExecuteBringToFront(object parameter)
        {
            _selectionService.PrimarySelectionDesigner.ParentDesigner.BringToFront();
            CommandManager.InvalidateRequerySuggested();
        }
        private void SelectionChanged(SelectionService obj)
        {
            // Forces WPF to re-run every CanExecute handler, since the z-order checks depend on
            // the primary selection.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
