using System;
using System.Collections.Generic;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The application's views of the settings view models (the ISettingsViewFactory the settings
    /// manager and the settings editors ask for): the generic editor window, the dialog of an
    /// array or lookup table, the panel that asks for missing settings, the window of the
    /// differences of a composite setting, the designed editor of a settings view and the offline
    /// editor of an offline editor button.
    /// </summary>
    public class SettingsViewFactory : ISettingsViewFactory
    {
        /// <summary>
        /// The window of the view model, owned by owner (a window); null for a view model that
        /// has no window here.
        /// </summary>
        public object GetView(object viewModel, object owner)
        {
            Window view;
            switch (viewModel)
            {
                case GenericSettingsEditorViewModel _:
                    view = new GenericSettingsEditorView();
                    break;
                case DesignedSettingsEditorViewModel _:
                    view = new DesignedSettingsEditorView();
                    break;
                case OfflineSettingsEditorViewModel _:
                    view = new Tool.OfflineSettingsEditorView();
                    break;
                case SettingsLookupTableEditorViewModel _:
                    view = new SettingsLookupTableEditorView();
                    break;
                case CompositeParameterDifferenceViewModel _:
                    view = new CompositeParameterDifferenceView();
                    break;
                default:
                    return null;
            }

            view.Owner = owner as Window;
            view.DataContext = viewModel;
            return view;
        }

        /// <summary>
        /// The panel lets go of its view model once it is taken out of its window (the wizard
        /// step is over).
        /// </summary>
        public object GetSettingsInputView(SettingsFile settings, IList<IParameterDescriptor> descriptors, ParameterDocumentUserRegistry registry,
            IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            var viewModel = new SettingsInputViewModel(settings, descriptors, null, registry, serviceProvider, userInteraction);
            var view = new SettingsEditorPanelView { DataContext = viewModel.SettingsEditorPanelViewModel };
            view.Unloaded += (sender, e) =>
            {
                view.Dispose();
                viewModel.Dispose();
            };
            return view;
        }

        public IWindowView GetCompositeDifferencesView(CompositeValueDifference valueDifference, SettingsFile file1, string file1Name,
            SettingsFile file2, string file2Name, object owner)
        {
            return (IWindowView)GetView(new CompositeParameterDifferenceViewModel(valueDifference, file1, file1Name, file2, file2Name), owner);
        }
    }
}
