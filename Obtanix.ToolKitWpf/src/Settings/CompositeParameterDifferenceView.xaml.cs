/*
 * Window that shows a composite parameter difference and can be opened through IWindowView either
 * modelessly or as a dialog. When it closes, it disposes a disposable data context and clears its
 * bindings.
 */
using System;
using System.Windows.Data;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for CompositeParameterDifferenceView.xaml
    /// </summary>
    public partial class CompositeParameterDifferenceView : CustomWindow, IWindowView
    {
        public CompositeParameterDifferenceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the view model before the bindings are cleared and before the base close
        /// handling runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (this.DataContext != null)
            {
                var dataContext = this.DataContext as IDisposable;
                if (dataContext != null)
                {
                    dataContext.Dispose();
                }
            }

            BindingOperations.ClearAllBindings(this);
            base.OnClosed(e);
        }

        void IWindowView.Show()
        { 
            this.Show();
        }

        bool? IWindowView.ShowDialog()
        {
            return this.ShowDialog();
        }
    }
}
