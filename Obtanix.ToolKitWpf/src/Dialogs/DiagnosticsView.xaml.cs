/*
 * Diagnostics window whose text box keeps its newest text in view and blocks the clipboard
 * commands copy, cut and paste.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class DiagnosticsView : CustomWindow
    {
        #region Constructors

        public DiagnosticsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void _diagnosticsTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs after every text change, so appended output stays visible without manual
            // scrolling.
            _diagnosticsTextBox.ScrollToEnd();
        }

        private void _diagnosticsTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                // Marking the preview event handled stops the command before the text box carries
                // it out.
                e.Handled = true;
            }
        }

        #endregion
    }
}
