/*
 * Builds a settings editor whose content is created in code: each time the data context is set to
 * a view model, a new parameter group view is built from it and placed in the scroll viewer.
 * Dispose releases whichever group view is shown at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for SettingsEditorPanelView.xaml
    /// </summary>
    public partial class SettingsEditorPanelView : UserControl, IDisposable
    {
        public SettingsEditorPanelView()
        {
            this.InitializeComponent();
            this.DataContextChanged += SettingsEditorPanelView_DataContextChanged;
        }
        public void Dispose()
        {
            // If no view model was ever set, the content is not a group view, so nothing is
            // disposed.
            if (_parameterGroupScrollViewer.Content is ParameterGroupView parameterGroupView)
            {
                parameterGroupView.Dispose();
            }
        }

        private void SettingsEditorPanelView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared data context leaves the previous group view shown.
            if (this.DataContext == null)
            {
                return;
            }

            // A non-null data context of any other type throws InvalidCastException here.
            SettingsEditorPanelViewModel viewModel = (SettingsEditorPanelViewModel)this.DataContext;

            ParameterGroupView parameterGroup = new ParameterGroupView(viewModel.ParameterGroupViewModel,
                                                                       new WpfPresentationFactory(null, null, null),
                                                                       viewModel.ServiceProvider, viewModel.UserInteraction, false);
            parameterGroup.DataContext = viewModel;
            parameterGroup.Tag = viewModel.ParameterGroupViewModel.Descriptor;
            parameterGroup.Name = "_parameterGroup";
            _parameterGroupScrollViewer.Content = parameterGroup;
        }

        public void ScrollToTop()
        {
            _parameterGroupScrollViewer.ScrollToTop();
        }
    }
}
