using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Telemetry;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// The window the wizards (load application, settings, device selection, login) run in: a
    /// title, the panel of the current step, Next and Cancel. Closing the window asks the wizard
    /// to cancel, as the Cancel button does, while Cancel is offered.
    /// </summary>
    public partial class WizardView : CustomWindow, IWizardUI
    {
        private bool _cancelRequested;

        public WizardView(string title, ITelemetry telemetry)
        {
            InitializeComponent();
            Title = title;
            UserInteraction = new WpfUserInteraction(this, title, telemetry);
        }

        public event Action NextButtonClicked;

        public event Action CancelButtonClicked;

        public IUserInteraction UserInteraction { get; }

        public bool NextButtonEnabled
        {
            get { return _nextButton.IsEnabled; }
            set { _nextButton.IsEnabled = value; }
        }

        public string NextButtonText
        {
            get { return (string)_nextButton.Content; }
            set { _nextButton.Content = value; }
        }

        public bool CancelButtonEnabled
        {
            get { return _cancelButton.IsEnabled; }
            set { _cancelButton.IsEnabled = value; }
        }

        public bool CancelButtonVisible
        {
            get { return _cancelButton.Visibility == Visibility.Visible; }
            set { _cancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public object CurrentPanel => _panelHost.Content;

        public void SwitchPanel(object panel, string title, string subtitle)
        {
            _errorText.Visibility = Visibility.Collapsed;
            _panelTitle.Text = title;
            _panelSubtitle.Text = subtitle;
            _panelHost.Content = panel;
        }

        public void ShowBusyState()
        {
            Cursor = Cursors.Wait;
        }

        public void ShowReadyState()
        {
            Cursor = null;
        }

        public void NextButtonPerformClick()
        {
            if (NextButtonEnabled)
            {
                NextButtonClicked?.Invoke();
            }
        }

        public void ShowError(string errorText)
        {
            _errorText.Text = errorText;
            _errorText.Visibility = string.IsNullOrEmpty(errorText) ? Visibility.Collapsed : Visibility.Visible;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The wizard closes the window itself once it has cancelled (or finished); a close by
            // the user is a cancel first.
            if (!_cancelRequested && CancelButtonVisible && CancelButtonEnabled && CancelButtonClicked != null)
            {
                _cancelRequested = true;
                e.Cancel = true;
                // After this event: the wizard may close the window, which it cannot while closing.
                Dispatcher.BeginInvoke(new Action(() => CancelButtonClicked?.Invoke()));
                return;
            }
            base.OnClosing(e);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            NextButtonClicked?.Invoke();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _cancelRequested = true;
            CancelButtonClicked?.Invoke();
        }
    }
}
