// Stand-in for System.Windows.Interactivity.Behavior<T> (Blend SDK, not served): a behaviour is
// attached to one object, which it sees as AssociatedObject from OnAttached on. Used by the
// FrameworkElementDragBehavior classes of 009 (Obtanix/ToolKit/Win/...) and 015 (WpfUtility/DragDrop).
namespace System.Windows.Interactivity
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
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }
    }
}
