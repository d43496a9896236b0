using Obtanix.ToolKit.Tool.Trending.Calculations;
using Obtanix.ToolKitWpf.Utility;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Expression Builder UI
    /// </summary>
    public partial class ExpressionBuilderView
    {
        private readonly Timer _closingWarningTimer;

        public ExpressionBuilderView()
        {
            this.InitializeComponent();

            // The timer fires once, three seconds after it is enabled, and is re-armed on each
            // refused close.
            _closingWarningTimer = new Timer(3000)
            {
                AutoReset = false
            };
            _closingWarningTimer.Elapsed += HideClosingWarning;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Get the binding context
            var viewModel = this.DataContext as ExpressionBuilderViewModel;

            if (viewModel != null)
            {
                // Make sure the expression is updated before we close
                var expressionBinding = _expressionTextBox.GetBindingExpression(TextBox.TextProperty);
                // Pushes pending text to the view model, so AllowClose judges the expression as
                // typed.
                if (expressionBinding != null && expressionBinding.IsDirty)
                    expressionBinding.UpdateSource();

                // Prompt the user for permission to close if necessary
                if (!viewModel.AllowClose())
                {
                    // Cancelling leaves the window open; the warning stays enabled until the timer
                    // hides it.
                    _closingWarningTextBlock.IsEnabled = true;
                    _closingWarningTimer.Enabled = true;
                    e.Cancel = true;
                    return;
                }
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Clean-up resources
            _dataLogParameterSelector.Dispose();
        }

        private void HideClosingWarning(object source, ElapsedEventArgs e)
        {
            // The timer raises Elapsed on a thread-pool thread, so the UI change is marshalled to
            // the dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                _closingWarningTextBlock.IsEnabled = false;
            }));

        }

        // If name change then auto select name field
        // Else select tau field
        private void _parameterVariablesDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Any column whose header is not "Name" is taken as the tau column.
            if (e.Column.Header.Equals("Name"))
            {
                ((ParameterVariable)e.Row.DataContext).IsRenaming = true;
            }
            else
            {
                ((ParameterVariable) e.Row.DataContext).IsChangingTau = true;
            }
        }


        // Select all the text and set the focus to it whenever entering a cell to edit
        private void _parameterVariablesDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            var contentPresenter = e.EditingElement as ContentPresenter;
            // Assumes the editing element is a ContentPresenter; text boxes are only found inside
            // one.
            var textBox = contentPresenter.FindVisualChild<TextBox>();
            if (textBox == null) return;
            
            textBox.Focus();
            textBox.SelectAll();
        }
    }
}
