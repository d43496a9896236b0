/*
 * Backs the tool designer window: it holds the tool document and three panel view models (tool
 * explorer, components, validation), exposes them for binding, and uses events to keep the shown
 * view and the selected tab in step. The current view lives in the components panel. Document view
 * changes and localization changes both surface as a "View" property change. When validation
 * navigation finishes, the window switches to the first tab and may resync the tool tree. Dispose
 * detaches all event handlers, disposes the panels, and then runs OnCloseView once before dropping
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Obtanix.Localize;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.ViewModels;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public class DesignToolsViewModel : INotifyPropertyChanged, IDisposable
    {
        private ToolDocument _toolDocument;

        private ToolExplorerPanelViewModel _toolExplorerPanelViewModel;
        private ComponentsPanelViewModel _componentsPanelViewModel;
        private ValidationPanelViewModel _validationPanelViewModel;

        private int _selectedTabIndex;

        // Constructors
        public DesignToolsViewModel(System.Windows.Window view, ToolDocument toolDocument,
            ComponentsPanelViewModel componentsPanelViewModel, ToolExplorerPanelViewModel toolExplorerPanelViewModel,
            ValidationPanelViewModel validationPanelViewModel, IUserInteraction userInteraction)
        {
            // IsInDesignMode stays true from construction until Dispose sets it back to false.
            IsInDesignMode = true;
            UserInteraction = userInteraction;

            _toolDocument = toolDocument;
            _toolExplorerPanelViewModel = toolExplorerPanelViewModel;
            _componentsPanelViewModel = componentsPanelViewModel;
            _validationPanelViewModel = validationPanelViewModel;

            // This needs to be before setting _componentsPanelViewModel.View
            _validationPanelViewModel.NavigationFinished += NavigationFinished;

            // Seeds the components panel with the document's current view; the setter stores null
            // in place of a disposed view.
            View = _toolDocument.CurrentOnlineView;

            // These static events keep a reference to this instance until Dispose unsubscribes it.
            LocalizationProvider.CurrentCultureChanged += CurrentCultureChanged;
            LocalizationProvider.LocalizationAddInChanged += LocalizationAddInChanged;
            _toolDocument.CurrentOnlineViewChanged += CurrentOnlineViewChanged;
        }

        public void Dispose()
        {
            LocalizationProvider.CurrentCultureChanged -= CurrentCultureChanged;
            LocalizationProvider.LocalizationAddInChanged -= LocalizationAddInChanged;

            if (_toolExplorerPanelViewModel != null)
            {
                _toolExplorerPanelViewModel.Dispose();
                _toolExplorerPanelViewModel = null;
            }
            if (_componentsPanelViewModel != null)
            {
                _componentsPanelViewModel.Dispose();
                _componentsPanelViewModel = null;
            }
            if (_validationPanelViewModel != null)
            {
                _validationPanelViewModel.NavigationFinished -= NavigationFinished;
                _validationPanelViewModel.Dispose();
                _validationPanelViewModel = null;
            }
            if (_toolDocument != null)
            {
                _toolDocument.CurrentOnlineViewChanged -= CurrentOnlineViewChanged;
                _toolDocument = null;
            }

            // Set before CloseView runs, so code invoked through OnCloseView already reads false;
            // nulling OnCloseView afterwards makes any later CloseView call do nothing.
            IsInDesignMode = false;
            CloseView();
            OnCloseView = null;
        }

        // Public Properties
        public bool IsInDesignMode { get; private set; }

        public Action OnCloseView { get; set; }

        public BaseView View
        {
            get
            {
                // The view is not stored here; it is read from and written to the components panel
                // view model.
                return _componentsPanelViewModel.View;
            }
            set
            {
                // A disposed view is replaced by null, so this setter never hands one to the
                // panel; "View" is raised even when the value is unchanged.
                _componentsPanelViewModel.View = (value != null && !value.IsDisposed) ? value : null;
                SignalPropertyChanged("View");
            }
        }

        public string SelectedTabHelpTopic
        {
            get
            {
                // Tab 0 maps to the tool creation help, 1 to components and 2 to validation; any
                // other index falls back to the general help page.
                switch (SelectedTabIndex)
                {
                    case 0: return "Html/Custom/CreateTool.htm";
                    case 1: return "Html/Custom/WorkComponents.htm";
                    case 2: return "Html/Custom/ToolValidation.htm";
                    default: return "Html/ToolKitHelp.htm";
                }
            }
        }
        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                // There is no equality check, so every assignment raises both notifications;
                // SelectedTabHelpTopic is raised because it is computed from this index.
                _selectedTabIndex = value;
                SignalPropertyChanged("SelectedTabIndex");
                SignalPropertyChanged("SelectedTabHelpTopic");
            }
        }

        public ToolExplorerPanelViewModel ToolExplorerPanelViewModel { get { return _toolExplorerPanelViewModel; } }
        public ComponentsPanelViewModel ComponentsPanelViewModel { get { return _componentsPanelViewModel; } }
        public ValidationPanelViewModel ValidationPanelViewModel { get { return _validationPanelViewModel; } }
        public IUserInteraction UserInteraction { get; }

        public void AddSelectionService(IServiceProvider serviceProvider)
        {
            _toolExplorerPanelViewModel.AddSelectionService(serviceProvider);
        }
        public void RemoveSelectionService(IServiceProvider serviceProvider)
        {
            _toolExplorerPanelViewModel.RemoveSelectionService(serviceProvider);
        }

        public void UpdateCurrentSelectionService(SelectionService selectionService)
        {
            _toolExplorerPanelViewModel.UpdateCurrentSelectionService(selectionService);
        }

        public void CloseView()
        {
            OnCloseView?.Invoke();
        }

        // Protected and Private Methods
        private void CurrentOnlineViewChanged(BaseView view)
        {
            View = view;
        }
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Culture and add-in changes do not swap the view; raising "View" makes bindings re-read
        /// it so localized content can refresh.
        /// </summary>
        private void CurrentCultureChanged(CultureInfo obj)
        {
            SignalPropertyChanged("View");
        }
        private void LocalizationAddInChanged(bool changed)
        {
            SignalPropertyChanged("View");
        }
        private void NavigationFinished(Stack<IToolGraphNode> stack)
        {
            // Finishing a validation navigation always brings the user back to the first tab.
            if (SelectedTabIndex != 0)
            {
                SelectedTabIndex = 0;
            }
            // The Stack<T>(IEnumerable) constructor pushes items in the order the source
            // enumerates them, top first, so the copy is reversed and Peek returns the bottom
            // element of the incoming stack, the one pushed first; an empty stack makes Peek throw
            // InvalidOperationException.
            var clonedStack = new Stack<IToolGraphNode>(stack);
            var node = clonedStack.Peek();
            var pageFolderDescriptor = node as PageFolderDescriptor;
            // The tool tree is synchronized with the selections only when that node is a
            // PageFolderDescriptor; other node types leave the tree as it is.
            if (pageFolderDescriptor != null)
            {
                _toolExplorerPanelViewModel.SynchronizeToolTreeWithCurrentSelections();
            }
        }

#region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
#endregion
    }
}
