/*
 * Pairs a string enumeration value with a SwitchablePanel and raises PropertyChanged when the
 * panel is reassigned; the constructor sets both without raising it.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    public class ValuePanelPairing : INotifyPropertyChanged
    {
        public ValuePanelPairing( string enumeration, SwitchablePanel panel )
        {
            Enumeration = enumeration;
            _panel = panel;
        }

        /// <summary>
        /// Only the constructor sets this, so it never raises PropertyChanged.
        /// </summary>
        public string Enumeration { get; private set; }

        private SwitchablePanel _panel;
        public SwitchablePanel Panel
        {
            get { return _panel; }
            set
            {
                // There is no equality check, so assigning the same panel still raises the event.
                _panel = value;
                // The property is passed as an expression rather than as a name string.
                SignalPropertyChanged(() => Panel);
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged( Expression<Func<object>> property )
        {
            NotificationExtensions.Notify( PropertyChanged, property );
        }

        #endregion
    }

}
