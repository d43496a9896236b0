using System;
using System.Windows;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The dialog that edits one array or lookup table of a settings file
    /// (SettingsLookupTableEditorViewModel): the table's control, built with the dialog's registry
    /// and polling group, so it shows and writes the settings of the file.
    /// </summary>
    public partial class SettingsLookupTableEditorView : CustomWindow, IWindowView
    {
        private readonly WpfPresentationFactory _presentationFactory = new WpfPresentationFactory(null, null, null);

        public SettingsLookupTableEditorView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is SettingsLookupTableEditorViewModel viewModel)
            {
                _tableContent.Content = _presentationFactory.BuildFrameworkElement(viewModel.ControlDescriptor, viewModel.ParameterDocumentUserRegistry,
                    viewModel.PollingGroupProvider, viewModel, viewModel.UserInteraction, false);
            }
        }

        /// <summary>
        /// The table's view model and the dialog's go with the dialog.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (_tableContent.Content is FrameworkElement tableView)
            {
                WpfPresentationFactoryBase.DisposeDataContext(tableView);
                (tableView as IDisposable)?.Dispose();
            }
            (DataContext as IDisposable)?.Dispose();
            base.OnClosed(e);
        }

        void IWindowView.Show()
        {
            Show();
        }

        bool? IWindowView.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
