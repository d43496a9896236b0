// Stand-in for ActiproSoftware.Windows.Input.DelegateCommand<T> (not served): a command that runs the
// delegate it was built with; 009's property editors set one as their ButtonCommand.
using System;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Input
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
