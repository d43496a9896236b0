/*
 * Holds the bindable state of a progress display that may be cancellable: message and progress
 * texts, a progress value with a range and step size, and an indeterminate flag. Each setter
 * raises PropertyChanged with its own property name. Cancellation works only when a cancel
 * callback was passed to the constructor; Cancel forwards to it and AllowCancel reports whether it
 * exists. Progress advances through PerformStep. ProgressFinished sets a flag and then invokes the
 * OnProgressFinished delegate, so a listener must be assigned before that call to be notified.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obtanix.ToolKit
{
    public class CancellableProgressViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A public delegate field rather than an event, so any holder can replace it; it runs
        /// synchronously inside ProgressFinished.
        /// </summary>
        public Action OnProgressFinished;

        private string _messageText;
        private string _progressText;
        private bool _isIndeterminate;
        /// <summary>
        /// Null when the parameterless constructor is used, which makes AllowCancel false and
        /// Cancel do nothing.
        /// </summary>
        private readonly Action _cancelRequested;
        /// <summary>
        /// The defaults give a range of 1 to 100 starting at 1 with a step of 1, so 99 PerformStep
        /// calls reach the maximum.
        /// </summary>
        private int _progressMinimum = 1;
        private int _progressMaximum = 100;
        private int _progressStep = 1;
        private int _progressValue = 1;

        public CancellableProgressViewModel()
        {}

        public CancellableProgressViewModel(Action cancelRequested)
        {
            _cancelRequested = cancelRequested;
        }

        public bool AllowCancel
        {
            get { return _cancelRequested != null; }
        }      

        public string MessageText
        {
            get { return _messageText; }
            set
            {
                _messageText = value;
                SignalPropertyChanged();
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                SignalPropertyChanged();
            }
        }

        public int ProgressMinimum
        {
            get { return _progressMinimum; }
            set
            {
                _progressMinimum = value;
                SignalPropertyChanged();
            }
        }

        public int ProgressMaximum
        {
            get { return _progressMaximum; }
            set
            {
                _progressMaximum = value;
                SignalPropertyChanged();
            }
        }

        public int ProgressStep
        {
            get { return _progressStep; }
            set
            {
                _progressStep = value;
                SignalPropertyChanged();
            }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                SignalPropertyChanged();
            }
        }

        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            set
            {
                _isIndeterminate = value;
                SignalPropertyChanged();
            }
        }

        /// <summary>
        /// Set only by ProgressFinished and never cleared; unlike the other properties, this change
        /// raises no PropertyChanged.
        /// </summary>
        public bool IsProgressFinished { get; private set; }

        public void PerformStep()
        {
            // Goes through the ProgressValue setter so bindings are notified; the sum is not
            // limited to ProgressMaximum, so a value of 98 with a step of 5 gives 103.
            ProgressValue += ProgressStep;
        }

        public void Cancel()
        {
            if (_cancelRequested != null)
            {
                _cancelRequested();
            }
        }

        public void ProgressFinished()
        {
            // The flag is set before the callback runs, so a handler that reads IsProgressFinished
            // sees true.
            IsProgressFinished = true;

            if (OnProgressFinished != null)
            {
                OnProgressFinished();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass no argument.
        /// </summary>
        private void SignalPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
