// Stand-in for Microsoft.Xaml.Behaviors.Behavior<T> (library not served): a behaviour is attached to
// one object, which it sees as AssociatedObject between OnAttached and OnDetaching.
// Used by 009 TextBoxEnterKeyUpdateBehavior and ToolDesigner/DragDrop/DragSourceBehavior.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }

            if (!(dependencyObject is T associatedObject))
            {
                throw new InvalidOperationException(string.Format("The behavior can only be attached to a {0}.", typeof(T).Name));
            }

            AssociatedObject = associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
