/*
 * This dialog lists missing data log files, and its options button closes it only when the view
 * model allows it. A refused attempt shows a warning text and starts a one-shot three-second
 * timer, and the timer's Elapsed handler collapses the warning again. Closing the window disposes
 * the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obtanix.ToolKitWpf.ViewModels.DataLog;


namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class MissingDataLogFilesView
    {
        System.Timers.Timer _closingWarningTimer;

        public MissingDataLogFilesView ()
        {
            InitializeComponent ();
            // With AutoReset set to false, the timer fires once each time it is enabled.
            _closingWarningTimer = new System.Timers.Timer(3000) { AutoReset = false };
            _closingWarningTimer.Elapsed += HideClosingWarning;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _closingWarningTimer.Dispose();
        }

        private void HideClosingWarning(object source, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a thread-pool thread, so the change to the text
            // block goes through the Dispatcher.
            this.Dispatcher.Invoke(new Action(() => _closingWarningTextBlock.Visibility = Visibility.Collapsed));
        }

        private void _openOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                if(this.DataContext is MissingDataLogFilesViewModel vm)
                {
                    if(!vm.AllowClose())
                    {
                        _closingWarningTextBlock.Visibility = Visibility.Visible;
                        _closingWarningTextBlock.IsEnabled = true;
                        _closingWarningTimer.Enabled = true;
                        return;
                    }
                    // Every file is found again (or removed): the options are opened.
                    DialogResult = true;
                }
            }
        }
    }
}
