// Stand-in for Microsoft.Xaml.Behaviors.TriggerCollection (library not served): the triggers of one
// element; each trigger is attached to that element when it is added and detached when removed.
using System;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private readonly DependencyObject _associatedObject;

        internal TriggerCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private TriggerCollection()
        {
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_associatedObject == null)
            {
                return;
            }

            // Clear raises a Reset that carries no old items, so cleared triggers stay attached
            // here, unlike the library's collection, which detaches them.
            if (e.OldItems != null)
            {
                foreach (TriggerBase trigger in e.OldItems)
                {
                    trigger.Detach();
                }
            }

            if (e.NewItems != null)
            {
                foreach (TriggerBase trigger in e.NewItems)
                {
                    trigger.Attach(_associatedObject);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }
}
