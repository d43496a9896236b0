// Stand-in for Microsoft.Xaml.Behaviors.EventTrigger (library not served): fires its actions when the
// element it is attached to raises the CLR event named by EventName (009 uses EventName="Click").
using System;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public class EventTrigger : TriggerBase
    {
        /// <summary>
        /// The default EventName here is null, so a trigger left without one listens to nothing;
        /// the library's default is Loaded.
        /// </summary>
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata(null, OnEventNameChanged));

        private EventInfo _event;
        private Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        protected override void OnAttached()
        {
            AddHandler();
        }

        protected override void OnDetaching()
        {
            RemoveHandler();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            trigger.RemoveHandler();
            trigger.AddHandler();
        }

        private void AddHandler()
        {
            if (AssociatedObject == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }

            // Only the associated object's events are searched; the library can also listen on a
            // SourceObject or SourceName.
            _event = AssociatedObject.GetType().GetEvent(EventName);
            if (_event == null)
            {
                throw new ArgumentException(string.Format("{0} has no event named {1}.", AssociatedObject.GetType().Name, EventName));
            }

            MethodInfo onEvent = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, onEvent);
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        private void RemoveHandler()
        {
            if (_event != null)
            {
                _event.RemoveEventHandler(AssociatedObject, _handler);
                _event = null;
                _handler = null;
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }
}
