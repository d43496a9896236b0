/*
 * Wraps an action and an optional enablement check as an ICommand that controls can bind to
 * directly, without routed events or a CommandBinding.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Commands
{
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// With no predicate, CanExecute always returns true.
        /// </summary>
        public RelayCommand(Action<object> execute) : this(execute, null) { }
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejecting a null action here lets Execute call it without a check; a null predicate
            // is accepted.
            if (execute == null) { throw new ArgumentNullException("execute"); }

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members

        /// <summary>
        /// The attribute makes the debugger step over this method, which WPF calls often.
        /// </summary>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-polls CanExecute
        /// whenever it suggests a requery, such as after input or InvalidateRequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion // ICommand Members
    }
}
