/*
 * Wraps a session as an item of a selectable list: any property change of the session is passed on
 * as a change of Session, and the selection action runs when IsSelected really changes, or when
 * the session changes while this item is selected. Dispose detaches the item from the session's
 * events.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// One device (its session) in a device selection list. Selecting it, or its session
    /// connecting or losing its connection, runs the selection action; a double click runs the
    /// double click action.
    /// </summary>
    public class DeviceViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly Action _selectionChanged;
        private readonly Action _doubleClicked;
        private bool _isSelected;

        public DeviceViewModel(ISession session, Action selectionChanged, Action doubleClicked)
        {
            Session = session;
            _selectionChanged = selectionChanged;
            _doubleClicked = doubleClicked;
            // The session now holds a reference to this item until Dispose removes the handler.
            Session.PropertyChanged += SessionPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ISession Session { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting the value it already has raises neither the notification nor the action.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                _selectionChanged?.Invoke();
            }
        }

        public void DoubleClicked()
        {
            _doubleClicked?.Invoke();
        }

        public void Dispose()
        {
            Session.PropertyChanged -= SessionPropertyChanged;
        }

        private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Whatever property the session names, listeners are told that Session changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Session)));
            // An unselected item only notifies and does not run the selection action.
            if (_isSelected)
            {
                _selectionChanged?.Invoke();
            }
        }
    }
}
