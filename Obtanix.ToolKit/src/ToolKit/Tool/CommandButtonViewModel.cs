/*
 * Represents one command button, holding its text and command descriptor. The enable check and the
 * click action are delegated to callbacks supplied by the owner, and each callback receives the
 * button itself, so one shared callback can serve many buttons. The layout version is looked up
 * from the service provider each time it is read.
 */
using System;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    public class CommandButtonViewModel : INotifyPropertyChanged
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly Func<CommandButtonViewModel, bool> _canExecuteCommand;
        private readonly Action<CommandButtonViewModel> _executeCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        public CommandButtonViewModel(
            string buttonText,
            EventStatusDescriptor.CommandDescriptor commandDescriptor,
            IServiceProvider serviceProvider,
            Func<CommandButtonViewModel, bool> canExecuteCommand,
            Action<CommandButtonViewModel> executeCommand)
        {
            ButtonText = buttonText;
            CommandDescriptor = commandDescriptor;

            _serviceProvider = serviceProvider;
            _canExecuteCommand = canExecuteCommand;
            _executeCommand = executeCommand;
        }

        public string ButtonText { get; }

        public EventStatusDescriptor.CommandDescriptor CommandDescriptor { get; }

        /// <summary>
        /// Re-queried on every access, and -1 means no ILayoutVersionProvider is registered. The
        /// service provider must be non-null here.
        /// </summary>
        public int LayoutVersion => (_serviceProvider.GetService(typeof(ILayoutVersionProvider))
            is ILayoutVersionProvider layoutVersionProvider) ? layoutVersionProvider.LayoutVersion : -1;

        public bool IsCommandAll => CommandDescriptor.IsCommandAll;

        /// <summary>
        /// The owner's predicate is evaluated again on each call, so the result can change between
        /// calls without this class raising any notification.
        /// </summary>
        public bool CanExecute() => _canExecuteCommand(this);

        public void Execute() => _executeCommand(this);
    }
}
