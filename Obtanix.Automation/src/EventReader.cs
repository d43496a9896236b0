using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// Reads event log from the device
    /// </summary>
    class EventReader
    {
        private readonly Action _eventsRead;
        private readonly IEventStatusParameter _parameter;
        private readonly List<Event> _eventStructures = new List<Event>();
        private DateTime _timeStamp = DateTime.MinValue;

        /// <summary>
        /// Initializes events statuschanged delegate and request events.
        /// </summary>
        internal EventReader(string eventParameterName, IParameterDocument parameterDocument, Action eventsRead)
        {
            _eventsRead = eventsRead;
            ParameterName eventParamName = new ParameterName(eventParameterName);
            _parameter = parameterDocument.GetEventStatusParameter(eventParamName);
            if(_parameter == null)
            {
                throw new ArgumentException("Event parameter cannot be found.");
            }

            // Subscribe before UpdateValue, so a status change raised during the call is still
            // caught.
            _parameter.StatusChanged += EventStatusChanged;
            _parameter.UpdateValue();
        }

        /// <summary>
        /// Property to return Events as EventValue type
        /// </summary>
        internal EventValue Events
        {
            get
            {
                // MinValue means no status has arrived yet, so the message tells the caller there
                // are no events.
                return new EventValue(_timeStamp, _timeStamp == DateTime.MinValue ? "No events available." : string.Empty, _eventStructures);
            }
        }

        /// <summary>
        /// This function will be called when status event log changed.
        /// </summary>
        private void EventStatusChanged(IStructure[] values)
        {
            // Unsubscribed on the first change, so each reader takes exactly one snapshot of the
            // log.
            _parameter.StatusChanged -= EventStatusChanged;
            _timeStamp = DateTime.Now;
            foreach (IStructure structure in values)
            {
                _eventStructures.Add(new Event(_parameter, structure));
            }
            _eventsRead();
        }
    }
}
