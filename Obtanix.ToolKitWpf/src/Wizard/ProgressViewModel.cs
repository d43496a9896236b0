/*
 * Holds the bindable state of a progress display: header and body text plus a numeric value inside
 * a min/max range. Each setter stores the new value and then raises PropertyChanged with that
 * property's name, so bound views refresh. No setter compares old and new values. Progress is not
 * clamped to MinValue and MaxValue, and the range itself is not checked.
 */
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class ProgressViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// With _minValue starting at 0, a new instance spans the range 0 to 1.
        /// </summary>
        private double _maxValue = 1;

        private double _minValue;

        private double _progress;

        #endregion Fields

        #region Properties

        public string HeaderMessage
        {
            get => _headerMessage;

            set
            {
                _headerMessage = value;
                SignalPropertyChanged(nameof(HeaderMessage));
            }
        }

        public string Message
        {
            get => _message;

            set
            {
                _message = value;
                SignalPropertyChanged(nameof(Message));
            }
        }

        public double MaxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                SignalPropertyChanged(nameof(MaxValue));
            }
        }

        public double MinValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                SignalPropertyChanged(nameof(MinValue));
            }
        }

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                SignalPropertyChanged(nameof(Progress));
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised while no handler is subscribed; otherwise the property name tells
        /// listeners which value changed.
        /// </summary>
        private void SignalPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Events

        #region Members

        private string _headerMessage;

        private string _message;

        #endregion
    }
}
