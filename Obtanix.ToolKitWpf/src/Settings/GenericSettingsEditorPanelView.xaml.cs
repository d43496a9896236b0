/*
 * Hosts a composite settings editor whose content is rebuilt each time the bound view model raises
 * a change for CompositeControlDescriptor. When the DataContext changes, the old view model is
 * unsubscribed and its editor objects are disposed. The new one is then subscribed, and a fresh
 * pages view model, page view model, presentation factory and polling provider are created. The
 * factory builds the displayed element from the descriptor. The previous element has its bindings
 * cleared and its data context disposed before it is replaced.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for GenericSettingsEditorPanelView.xaml
    /// </summary>
    public partial class GenericSettingsEditorPanelView : UserControl
    {
        /// <summary>
        /// These four fields are created together in SetupCompositeEditor and cleared together in
        /// DisposeCompositorEditor; they stay null while no panel view model is set.
        /// </summary>
        private CompositeWpfPresentationFactory _presentationFactory;
        private PagesViewModel _pagesVm;
        private SettingsPageViewModel _pageVm;
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;

        /// <summary>
        /// The constructor
        /// </summary>
        public GenericSettingsEditorPanelView()
        {
            InitializeComponent();

            DataContextChanged += GenericSettingsEditorPanelView_DataContextChanged;
        }

        /// <summary>
        /// Returns null when DataContext is not a GenericSettingsEditorPanelViewModel, in which
        /// case setup builds nothing.
        /// </summary>
        private GenericSettingsEditorPanelViewModel ViewModel
        {
            get { return DataContext as GenericSettingsEditorPanelViewModel; }
        }

        private void SetupCompositeEditor()
        {
            if (this.ViewModel == null)
                return;

            _pagesVm = new PagesViewModel(this.ViewModel.ServiceProvider, this.ViewModel.UserInteraction, 0);
            _pageVm = new SettingsPageViewModel(_pagesVm, this.ViewModel.ServiceProvider, this.ViewModel.UserInteraction);

            // The factory reads _pageVm through a lambda, so it gets the page view model current
            // at build time.
            _presentationFactory = new CompositeWpfPresentationFactory(() => _pageVm, null);

            // Each call of this provider returns a new NullParameterPollingGroupProvider.
            _pollingGroupProvider = () =>
                {
                    return new NullParameterPollingGroupProvider();
                };
        }

        private void DisposeCompositorEditor()
        {
            if (_pagesVm != null)
                _pagesVm.Dispose();

            if (_pageVm != null)
                _pageVm.Dispose();

            _pagesVm = null;
            _pageVm = null;
            _presentationFactory = null;
            _pollingGroupProvider = null;
        }

        private void GenericSettingsEditorPanelView_DataContextChanged(
            object sender, 
            DependencyPropertyChangedEventArgs e)
        {
            var oldViewModel = e.OldValue as INotifyPropertyChanged;

            // Unsubscribing before disposal stops the old view model from calling back into a
            // handler whose editor objects are gone.
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= ViewModelPropertyChanged;
                DisposeCompositorEditor();
            }

            var viewModel = e.NewValue as INotifyPropertyChanged;

            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModelPropertyChanged;
                SetupCompositeEditor();
            }
        }

        private void ViewModelPropertyChanged(
            object sender, 
            PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; only a new descriptor triggers a rebuild.
            if (e.PropertyName == "CompositeControlDescriptor")
            {
                FrameworkElement compositeDisplay = null;

                // A null descriptor leaves compositeDisplay null, so the editor is emptied rather
                // than left showing the old page.
                if (this.ViewModel != null && this.ViewModel.CompositeControlDescriptor != null)
                {
                    compositeDisplay = _presentationFactory.BuildFrameworkElement(
                        this.ViewModel.CompositeControlDescriptor,
                        this.ViewModel.ParameterDocumentUserRegistry,
                        _pollingGroupProvider,
                        this.ViewModel, // display context
                        this.ViewModel.UserInteraction,
                        smoothLayout: true);
                }

                var currentView = _compositeEditor.Content as FrameworkElement;

                if (currentView != null)
                {
                    // Bindings are cleared and the data context disposed so the removed or replaced
                    // page stops tracking the view model.
                    System.Windows.Data.BindingOperations.ClearAllBindings(currentView);
                    WpfPresentationFactoryBase.DisposeDataContext(currentView);

                    var disposable = currentView as IDisposable;

                    if (disposable != null)
                        disposable.Dispose();
                }

                _compositeEditor.Content = compositeDisplay;
            }
        }
    }
}
