// Stand-in for SciChart.Charting.Common.Helpers.ActionCommand (not served): a command that runs the
// action it was built with (009 Tool/TimeSpanZoomInOutModifier's zoom commands).
using System;
using System.Windows.Input;

namespace SciChart.Charting.Common.Helpers
{
    public class ActionCommand : ICommand
    {
        private readonly Action _execute;

        public ActionCommand(Action execute)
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
            _execute();
        }
    }
}
