// Stand-in for Microsoft.Xaml.Behaviors.TriggerBase (library not served): a trigger holds the actions
// written inside it in XAML and runs them, in order, when it fires.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(FreezableCollection<TriggerAction>), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new FreezableCollection<TriggerAction>());
        }

        public FreezableCollection<TriggerAction> Actions
        {
            get { return (FreezableCollection<TriggerAction>)GetValue(ActionsProperty); }
        }

        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Unlike the library's Attach, this one neither refuses a second associated object nor
        /// attaches the actions to that object.
        /// </summary>
        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions(object parameter)
        {
            // Every action runs here; the library skips actions that are disabled.
            foreach (TriggerAction action in Actions)
            {
                action.Invoke(parameter);
            }
        }
    }
}
