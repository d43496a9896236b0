/*
 * Turns a routed command plus an action and an optional predicate into a CommandBinding that an
 * adapter can add to a window, and whose handlers Dispose later detaches.
 */
using System;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Commands
{
    public class RelayCommandBinding : CommandBinding, IDisposable
    {
        /// <summary>
        /// The constructor does not check either delegate; both handlers below tolerate null.
        /// </summary>
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        #region Constructors
        public RelayCommandBinding(ICommand command, Action<object> execute, Predicate<object> canExecute) 
            : base(command)
        {
            _execute = execute;
            _canExecute = canExecute;

            // Subscribing its own handlers makes the delegates answer the routed CanExecute and
            // Executed events for the command.
            CanExecute += OnCanExecute;
            Executed += OnExecuted;
        }

        public RelayCommandBinding(ICommand command, Action<object> execute) 
            : this(command, execute, null) { }

        #endregion // Constructors
        /// <summary>
        /// Only removes the handlers; the binding stays in any collection it was added to.
        /// </summary>
        public void Dispose()
        {
            CanExecute -= OnCanExecute;
            Executed -= OnExecuted;
        }

        private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // With no action, nothing runs, but the event is still marked handled.
            _execute?.Invoke(e.Parameter);
            // Marking the event handled stops it from bubbling on to outer bindings of the same
            // command.
            e.Handled = true;
        }

        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool? canExecute = _canExecute?.Invoke(e.Parameter);
            // A missing predicate reports true, as in RelayCommand, so a binding built without
            // one leaves its command enabled.
            e.CanExecute = canExecute ?? true;
            // Marking the query handled stops it at this binding, so an outer binding for the same
            // command cannot change the answer.
            e.Handled = true;
        }
    }
}
