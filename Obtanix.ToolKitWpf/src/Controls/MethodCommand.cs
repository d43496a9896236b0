using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// The command of a view model action, written in XAML as <c>{controls:MethodCommand Name}</c>:
    /// the view models offer their actions as a method <c>Name</c> (with no parameter, or with one
    /// that receives the command parameter) and an optional guard <c>CanName</c> (a method with the
    /// same parameters, or a bool property); without a guard the action is always enabled. The view
    /// model is the data context of the element the command is set on, read at each use, so the
    /// command follows a changed data context. Set in a style, where there is no element, the
    /// command acts on its command parameter (e.g. the item of a menu), whose action then takes no
    /// parameter.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ICommand))]
    public class MethodCommand : MarkupExtension, ICommand
    {
        private readonly DependencyObject _element;

        public MethodCommand()
        {
        }

        public MethodCommand(string methodName)
        {
            MethodName = methodName;
        }

        private MethodCommand(string methodName, DependencyObject element)
        {
            MethodName = methodName;
            _element = element;
        }

        public string MethodName { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// In a template the target is not yet an element: the extension itself is returned and
        /// provides a command for each element the template builds.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (provideValueTarget?.TargetObject is DependencyObject element)
            {
                return new MethodCommand(MethodName, element);
            }

            return this;
        }

        public bool CanExecute(object parameter)
        {
            var viewModel = GetViewModel(parameter);
            if (viewModel == null || FindMethod(viewModel.GetType(), MethodName) == null)
            {
                return false;
            }

            var guard = FindMethod(viewModel.GetType(), "Can" + MethodName);
            if (guard != null)
            {
                try
                {
                    return (bool)Invoke(guard, viewModel, parameter);
                }
                catch (TargetInvocationException) when (parameter == null)
                {
                    // A guard that needs the command parameter cannot allow the action before the
                    // parameter has been bound.
                    return false;
                }
            }

            var guardProperty = viewModel.GetType().GetProperty("Can" + MethodName, BindingFlags.Public | BindingFlags.Instance);
            return guardProperty == null || (bool)guardProperty.GetValue(viewModel);
        }

        public void Execute(object parameter)
        {
            var viewModel = GetViewModel(parameter);
            var method = viewModel == null ? null : FindMethod(viewModel.GetType(), MethodName);
            if (method != null)
            {
                Invoke(method, viewModel, parameter);
            }
        }

        private object GetViewModel(object parameter)
        {
            switch (_element)
            {
                case FrameworkElement frameworkElement:
                    return frameworkElement.DataContext;
                case FrameworkContentElement frameworkContentElement:
                    return frameworkContentElement.DataContext;
                default:
                    return parameter;
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(method => method.Name == name && method.GetParameters().Length <= 1)
                .OrderBy(method => method.GetParameters().Length)
                .FirstOrDefault();
        }

        private static object Invoke(MethodInfo method, object viewModel, object parameter)
        {
            return method.GetParameters().Length == 0
                ? method.Invoke(viewModel, null)
                : method.Invoke(viewModel, new[] { parameter });
        }
    }
}
