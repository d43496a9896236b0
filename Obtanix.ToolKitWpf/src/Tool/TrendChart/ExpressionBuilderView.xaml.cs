/*
 * Hosts the expression builder window. Before closing, it pushes any unsent text from the
 * expression box to its binding source and asks the ExpressionBuilderViewModel whether closing is
 * allowed. If it is not, the close is cancelled, the warning text is enabled, and a one-shot timer
 * disables the warning again after three seconds. The parameter grid handlers flag which part of
 * the variable is being edited and select the editor's text, so one click is enough to start
 * typing.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System.Timers;
using ActiproSoftware.Windows;
using Obtanix.ToolKitWpf.Utility;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Tool.TrendChart
{
    /// <summary>
    /// Interaction logic for ExpressionBuilderView.xaml
    /// </summary>
    public partial class ExpressionBuilderView : CustomWindow
    {
        private Timer _closingWarningTimer;

        public ExpressionBuilderView()
        {
            InitializeComponent();

            // With AutoReset off, the 3000 ms timer raises Elapsed once per start rather than
            // repeatedly.
            _closingWarningTimer = new Timer(3000);
            _closingWarningTimer.AutoReset = false;
            _closingWarningTimer.Elapsed += new ElapsedEventHandler(HideClosingWarning);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.DataContext != null)
            {
                ExpressionBuilderViewModel dataContext = this.DataContext as ExpressionBuilderViewModel;

                if (dataContext != null)
                {
                    // If the text box holds edits not yet written to its source (IsDirty), they
                    // are pushed first. AllowClose then judges the expression as typed rather than
                    // the last committed one.
                    BindingExpression bindingExpression = _expressionTextBox.GetBindingExpression(TextBox.TextProperty);
                    if (bindingExpression != null)
                    {
                        if (bindingExpression.IsDirty)
                            bindingExpression.UpdateSource();
                    }

                    if (!dataContext.AllowClose())
                    {
                        _closingWarningTextBlock.IsEnabled = true;
                        _closingWarningTimer.Enabled = true;
                        e.Cancel = true;
                        return;
                    }
                }
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // This only runs for a close that went ahead, because a refused close is cancelled in
            // OnClosing.
            _dataLogParameterSelector.Dispose();
        }

        private void HideClosingWarning(object source, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the change to the text block is
            // marshalled to the window's UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                _closingWarningTextBlock.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Any column whose header is not "Name" is treated as the tau column.
        /// </summary>
        private void _parameterVariablesDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Allow the user to click once in the cell to perform edit
            if (e.Column.Header.Equals("Name"))
                ((Obtanix.ToolKit.Tool.Trending.Calculations.ParameterVariable)e.Row.DataContext).IsRenaming = true;
            else
                ((Obtanix.ToolKit.Tool.Trending.Calculations.ParameterVariable)e.Row.DataContext).IsChangingTau = true;
        }

        private void _parameterVariablesDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Highlight the textbox upon clicking into the edit mode cell so the user does not
            // have to select the contents
            ContentPresenter presenter = e.EditingElement as ContentPresenter;
            if (presenter == null)
                return;

            TextBox textBox = presenter.FindVisualChild<TextBox>();
            if (textBox == null)
                return;

            textBox.Focus();
            textBox.SelectAll();
        }
    }
}
