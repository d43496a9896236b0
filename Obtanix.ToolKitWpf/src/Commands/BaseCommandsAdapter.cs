using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Commands
{
    /// <summary>
    /// Base of the classes that connect routed commands to the handlers of one window. The owner
    /// registers the bindings with AddCommandBindings once the adapter is built; Dispose takes them
    /// off the window again unless the adapter was built to remove them itself.
    /// </summary>
    public abstract class BaseCommandsAdapter : IDisposable
    {
        private readonly Window _window;
        private readonly bool _removeCommandBindingsOnDispose;
        private readonly List<CommandBinding> _commandBindings = new List<CommandBinding>();

        protected BaseCommandsAdapter(Window window)
            : this(window, true)
        {
        }

        /// <param name="window">The window whose command bindings are changed.</param>
        /// <param name="removeCommandBindingsOnDispose">False when the subclass removes its bindings
        /// in its own Dispose.</param>
        protected BaseCommandsAdapter(Window window, bool removeCommandBindingsOnDispose)
        {
            _window = window;
            _removeCommandBindingsOnDispose = removeCommandBindingsOnDispose;
        }

        /// <summary>
        /// Registers the adapter's bindings with the window.
        /// </summary>
        internal abstract void AddCommandBindings();

        /// <summary>
        /// Takes every binding this adapter added off the window.
        /// </summary>
        internal virtual void RemoveCommandBindings()
        {
            foreach (var commandBinding in _commandBindings.ToArray())
            {
                RemoveCommandBinding(commandBinding);
            }
        }

        public virtual void Dispose()
        {
            if (_removeCommandBindingsOnDispose)
            {
                RemoveCommandBindings();
            }
        }

        /// <summary>
        /// Adds the binding to the window; a binding already there is not added twice.
        /// </summary>
        protected void AddCommandBinding(CommandBinding commandBinding)
        {
            if (_window.CommandBindings.Contains(commandBinding))
            {
                return;
            }

            _window.CommandBindings.Add(commandBinding);
            _commandBindings.Add(commandBinding);
        }

        protected void RemoveCommandBinding(CommandBinding commandBinding)
        {
            _window.CommandBindings.Remove(commandBinding);
            _commandBindings.Remove(commandBinding);
        }
    }
}
