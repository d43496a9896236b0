using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// One event of an event status control as a row: its values in the order of the visible
    /// columns, and whether the user selected it (the commands of one event act on the selected
    /// events).
    /// </summary>
    public class EventViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public EventViewModel(IStructure eventData, EventValue[] values)
        {
            EventData = eventData;
            Values = values;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IStructure EventData { get; }

        public EventValue[] Values { get; }

        /// <summary>
        /// The event's identifier: its first value; null when it has none.
        /// </summary>
        public int? Identifier
        {
            get
            {
                if (EventData?.Value == null || EventData.Value.Length == 0 || EventData.Value[0] == null)
                {
                    return null;
                }
                int identifier;
                return int.TryParse(EventData.Value[0].AsString(), out identifier) ? identifier : (int?)null;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
