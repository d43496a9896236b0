using System;
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The window of the designed editor of a settings view (DesignedSettingsEditorViewModel): the
    /// page of the view, built on the editor's page view model, designed while the editor is
    /// designed. The window closes only once the editor lets it.
    /// </summary>
    public partial class DesignedSettingsEditorView : CustomWindow, IWindowView
    {
        private CompositeWpfPresentationFactory _presentationFactory;

        public DesignedSettingsEditorView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Activated += OnActivated;
        }

        /// <summary>
        /// The editor takes over the design tools, the user interaction and the search window.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            (DataContext as DesignedSettingsEditorViewModel)?.DesignedSettingsEditorViewActivated();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is DesignedSettingsEditorViewModel editor)
            {
                var toolDocumentProvider = (IToolDocumentProvider)editor.GetService(typeof(IToolDocumentProvider));
                _presentationFactory = new CompositeWpfPresentationFactory(() => editor.PageViewModel, toolDocumentProvider)
                {
                    IsDesigning = editor.InitializedInDesignMode
                };
                _pageViewScrollViewer.Content = _presentationFactory.BuildPageView(editor, editor.UserInteraction);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (DataContext is BaseSettingsEditorViewModel editor)
            {
                e.Cancel = !editor.Close();
            }
        }

        /// <summary>
        /// The page view lets go of its view models, and the factory of what it kept for them.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            (_pageViewScrollViewer.Content as IDisposable)?.Dispose();
            _pageViewScrollViewer.Content = null;
            _presentationFactory?.DestroyComponentState();
            (DataContext as DesignedSettingsEditorViewModel)?.SettingsEditorClosed();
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
