using System;
using System.Collections.Generic;
using System.Text;

namespace Obtanix.Automation
{
    /// <summary>
    /// This class represents events list.
    /// </summary>
    public class EventValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly List<Event> _events;

        /// <summary>
        /// Initializes new instane of the Event Information
        /// </summary>
        public EventValue(DateTime timeStamp, string errorMessage, List<Event> events)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _events = events;
        }

        /// <summary>
        /// Gets the time at which the timestamp was captured.
        /// </summary>
        public DateTime TimeStamp { get { return _timeStamp; } }

        /// <summary>
        /// Gets the error message associated with the timestamp.
        /// </summary>
        public string ErrorMessage { get { return _errorMessage; } }

        /// <summary>
        /// Gets the actual data of events
        /// </summary>
        public Event[] Data { get { return _events.ToArray(); } }

        /// <summary>
        /// This function converts all events in the List to a string.
        /// </summary>
        public override string ToString()
        {
            if (_events.Count == 0)
            {
                // No events.
                return "No events";
            }

            StringBuilder currentData = new StringBuilder();
            foreach (Event evt in _events)
            {
                // Each event goes on its own line, and the result ends with a newline.
                currentData.Append(evt.ToString() + "\n");
            }
            return currentData.ToString();
        }
    }
}
