using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    /// <summary>
    /// Instances of this class can be data-bound to a UI element to display
    /// an item in a list that supports keyboard shortcuts, tooltips, images,
    /// and executing and enabling a command.
    /// </summary>
    public class CommandListItemSource
    {
        private ICommand _command;

        /// <summary>
        /// Internal, so items are built only in this assembly. KeyTip is display text only and
        /// registers no gesture.
        /// </summary>
        internal CommandListItemSource(ICommand command, string fullName, string keyTip, string toolTip, string imageResourceKey)
        {
            _command = command;

            FullName = fullName;
            KeyTip = keyTip;
            ToolTip = toolTip;
            ImageResourceKey = imageResourceKey;
        }

        /// <summary>
        /// The full name of the item.
        /// </summary>
        public string FullName { get; }

        /// <summary>
        /// Keyboard shortcuts (ex. Ctrl+N).
        /// </summary>
        public string KeyTip { get; }

        /// <summary>
        /// A longer description of the command.
        /// </summary>
        public string ToolTip { get; }

        /// <summary>
        /// A resource key for an XAML image.
        /// </summary>
        public string ImageResourceKey { get; }

        /// <summary>
        /// Checks if this instance can be executed.
        /// </summary>
        /// <returns>Whether this instance can be executed.</returns>
        public bool CanExecute()
        {
            // Reports the state of the wrapped command.
            return _command.CanExecute(null);
        }

        /// <summary>
        /// Executes this instance if it is allowed.
        /// </summary>
        public void Execute()
        {
            // Passes no parameter. For routed commands such as ApplicationCommands.New, WPF then
            // targets the element with keyboard focus.
            if (CanExecute())
                _command.Execute(null);
        }
    }
}
