/*
 * Exposes zoom in, zoom out and zoom full as bindable ICommand properties backed by delegates
 * supplied by the chart owner. SetZoomCommandDelegates builds fresh commands and raises
 * PropertyChanged for all three, so bindings pick them up. ClearDelegates nulls everything and
 * raises the same notifications. The owner calls CommandChanged whenever the ability to zoom out
 * may have changed, which re-asks WPF to check CanExecute only when the result actually flips.
 */
using Obtanix.ToolKitWpf.Commands;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Controls
{
    public class ZoomCommandsAdapter : INotifyPropertyChanged
    {
        /// <summary>
        /// A public field the owner invokes to report a possible change in zoom-out availability.
        /// It is null until SetZoomCommandDelegates runs and again after ClearDelegates, so callers
        /// must null-check it.
        /// </summary>
        public Action CommandChanged;

        private RelayCommand _zoomInCommand;
        private RelayCommand _zoomOutCommand;
        private RelayCommand _zoomFullCommand;

        private Action _zoomIn;
        private Action _zoomOut;
        private Action _zoomFull;
        private Func<bool> _canZoomOut;
        /// <summary>
        /// The last computed zoom-out availability, starting at false. Comparing against it avoids
        /// a command requery when nothing changed.
        /// </summary>
        private bool _zoomOutEnabled;

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public void SetZoomCommandDelegates(Action zoomIn, Action zoomOut, Func<bool> canZoomOut, Action zoomFull)
        {
            _zoomIn = zoomIn;
            _zoomOut = zoomOut;
            _canZoomOut = canZoomOut;
            _zoomFull = zoomFull;
            _zoomInCommand = new RelayCommand(ZoomIn);
            _zoomOutCommand = new RelayCommand(ZoomOut, CanZoomOut);
            _zoomFullCommand = new RelayCommand(ZoomFull);
            CommandChanged = CanZoomOutChanged;
            // New command instances were created, so bound views must re-read all three
            // properties.
            SignalCommandsChanged();
        }

        public void ClearDelegates()
        {
            _zoomIn = null;
            _zoomOut = null;
            _zoomFull = null;
            _canZoomOut = null;
            _zoomInCommand = null;
            _zoomOutCommand = null;
            _zoomFullCommand = null;
            CommandChanged = null;
            // After this the three command properties return null, and bindings are told so.
            SignalCommandsChanged();
        }

        private void ZoomIn(object parameter)
        {
            _zoomIn?.Invoke();
        }

        private void ZoomFull(object obj)
        {
            _zoomFull?.Invoke();
        }

        private void CanZoomOutChanged()
        {
            bool newZoomOutEnabled = CanZoomOut();
            if (_zoomOutEnabled != newZoomOutEnabled)
            {
                _zoomOutEnabled = newZoomOutEnabled;
                // Asks WPF's CommandManager to raise RequerySuggested, so commands re-check
                // whether they can execute.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool CanZoomOut(object obj)
        {
            return CanZoomOut();
        }

        private bool CanZoomOut()
        {
            // With no delegate set, zoom out is reported as unavailable.
            return _canZoomOut == null ? false : _canZoomOut();
        }

        private void ZoomOut(object obj)
        {
            _zoomOut?.Invoke();
        }

        public ICommand ZoomInCommand
        {
            get { return _zoomInCommand; }
        }

        public ICommand ZoomOutCommand
        {
            get { return _zoomOutCommand; }
        }

        public ICommand ZoomFullCommand
        {
            get { return _zoomFullCommand; }
        }
        #region Property Signalling

        private void SignalCommandsChanged()
        {
            SignalPropertyChanged("ZoomInCommand");
            SignalPropertyChanged("ZoomOutCommand");
            SignalPropertyChanged("ZoomFullCommand");
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
