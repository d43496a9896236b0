/*
 * Connects the design tools form to its sub-controllers. The constructor builds the tool
 * properties, component property grid and components panel controllers. The tool explorer and
 * settings explorer are created lazily, the first time a ToolDocument is assigned. Assigning
 * ToolDocument hands the document to both explorers and sets View from the document's current
 * online view; that updates the form's view text and reloads the components panel. Explorer
 * requests to edit a page or change the selected view are passed on to a ToolDesignViewController
 * looked up from the application singleton, and Dispose releases every controller it holds.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using System.ComponentModel.Design;
using System.Windows;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// This class manages the designer side of the designer-controller pair for the
    /// DesignToolsForm.
    /// </summary>
    public class DesignToolsFormController : IDisposable
    {
        private DesignToolsForm _designToolsForm;
        private ToolPropertiesEditorPanelController _toolPropertiesEditorPanelController;
        private ComponentPropertiesGridController _componentPropertiesGridController;
        private ComponentsPanelController _componentsPanelController;
        private ComponentsPanelViewModel _componentsPanelViewModel;
        /// <summary>
        /// Assigned only through the ToolDocument property, so it stays null until that setter
        /// first runs.
        /// </summary>
        private ToolDocument _toolDocument;
        /// <summary>
        /// Both explorer controllers stay null until the first ToolDocument assignment creates
        /// them.
        /// </summary>
        private ToolExplorerUIController _toolExplorerUI;
        private SettingsExplorerUIController _settingsExplorerUI;
        private readonly IServiceProvider _serviceProvider;
        private readonly Window _wpfOwner;

        /// <summary>
        /// The toolDocument argument goes only to the sub-controllers and is not stored in
        /// _toolDocument, so no explorers exist until the ToolDocument property is set.
        /// </summary>
        public DesignToolsFormController(DesignToolsForm designToolsForm, ToolDocument toolDocument, Control rootDesignerView, IServiceProvider serviceProvider, Window owner)
        {
            _designToolsForm = designToolsForm;
            _serviceProvider = serviceProvider;
            _wpfOwner = owner;

            _toolPropertiesEditorPanelController = new ToolPropertiesEditorPanelController(_designToolsForm.ToolPropertiesEditorPanel, toolDocument, _designToolsForm);
            _componentPropertiesGridController = new ComponentPropertiesGridController(_designToolsForm.ComponentPropertyGrid, _designToolsForm.SelectNextComponentLinkLabel);
            _componentsPanelController = new ComponentsPanelController(_designToolsForm.ComponentsPanel, rootDesignerView, toolDocument, serviceProvider);
        }

        #region IDisposable implementation

        /// <summary>
        /// Each controller field is nulled after disposal, so a repeated call skips it. The form is
        /// only dereferenced here, not disposed.
        /// </summary>
        public void Dispose()
        {
            if (_toolPropertiesEditorPanelController != null)
            {
                _toolPropertiesEditorPanelController.Dispose();
                _toolPropertiesEditorPanelController = null;
            }
            if (_componentPropertiesGridController != null)
            {
                _componentPropertiesGridController.Dispose();
                _componentPropertiesGridController = null;
            }
            if (_componentsPanelController != null)
            {
                _componentsPanelController.Dispose();
                _componentsPanelController = null;
            }
            if (_toolExplorerUI != null)
            {
                _toolExplorerUI.Dispose();
                _toolExplorerUI = null;
            }
            if (_settingsExplorerUI != null)
            {
                _settingsExplorerUI.Dispose();
                _settingsExplorerUI = null;
            }

            _designToolsForm = null;
        }
       
        #endregion
        
        /// <summary>
        /// Gets the view being operated on by the class. The view sets the "context".
        /// </summary>
        public IView View
        {
            // The view is held by the components panel controller rather than by a field here, so
            // the getter and setter stay in step with it.
            get { return _componentsPanelController.View; }
            set
            {
                // The form shows an empty string for a null or disposed view, otherwise the view's
                // name. The components panel controller then ignores an unchanged view; for a new
                // one it moves its device listeners to the new view and rebuilds the device list.
                _designToolsForm.SetCurrentViewText(value == null || value.IsDisposed ? string.Empty : value.Name.ToString());
                _componentsPanelController.View = value;
            }
        }

        public void AddSelectionService(ISelectionService selectionService)
        {
            _componentPropertiesGridController.AddSelectionService(selectionService);
        }

        /// <summary>
        /// The components panel controller implements IToolboxService, so designer toolbox calls
        /// such as selection and serialization are handled there.
        /// </summary>
        public IToolboxService GetIToolboxService()
        {
            return _componentsPanelController;
        }

        /// <summary>
        /// The current ToolDocument to be editing.
        /// </summary>
        public ToolDocument ToolDocument
        {
            get 
            { 
                return _toolDocument; 
            }
            set
            {
                // Assigning the current document again returns early, so neither the explorers nor
                // the view are reset.
                if (_toolDocument == value) return;
                _toolDocument = value;
                if (_toolExplorerUI == null)
                {
                    AddToolExplorer();
                }
                if (_settingsExplorerUI == null)
                {
                    AddSettingsExplorer();
                }
                // The tool explorer receives the document before View moves to the document's
                // current online view; the settings explorer is updated last.
                _toolExplorerUI.ToolDocument = _toolDocument;
                View = _toolDocument.CurrentOnlineView;
                _settingsExplorerUI.ToolDocument = _toolDocument;
            }
        }

        private void AddSettingsExplorer()
        {
            _settingsExplorerUI = new SettingsExplorerUIController(_toolDocument, _designToolsForm, _serviceProvider, _wpfOwner);
            _settingsExplorerUI.EditPageRequested += EditPageRequested;

            // Layout is suspended so the dock, padding and panel changes cause a single layout
            // pass when ResumeLayout(true) runs.
            _designToolsForm.SuspendLayout();
            _settingsExplorerUI.ContentControl.Dock = DockStyle.Fill;
            // Leaves a 10-pixel gap above the explorer content.
            _settingsExplorerUI.ContentControl.Padding = new Padding(0, 10, 0, 0);
            _designToolsForm.AddSettingsExplorerPanel(_settingsExplorerUI.ContentControl);
            _designToolsForm.ResumeLayout(true);
        }

        /// <summary>
        /// Adds the ToolExplorer to the DesignToolsForm.
        /// </summary>
        private void AddToolExplorer()
        {
            // Instantiate the tool explorer controller.
            _toolExplorerUI = new ToolExplorerUIController(_toolDocument, _designToolsForm, _serviceProvider, _wpfOwner);
            _toolExplorerUI.EditPageRequested += EditPageRequested;
            _toolExplorerUI.SelectedViewChanged += _toolExplorerUI_SelectedViewChanged;
            // Add the ToolExplorer to the DesignToolsForm's ToolExplorerPanel.
            _designToolsForm.SuspendLayout();
            _toolExplorerUI.ContentControl.Dock = DockStyle.Fill;
            _toolExplorerUI.ContentControl.Padding = new Padding(0, 10, 0, 0);
            _designToolsForm.AddToolExplorerPanel(_toolExplorerUI.ContentControl);
            _designToolsForm.ResumeLayout(true);
        }

        /// <summary>
        /// The design view controller is looked up on every event; if no such service is
        /// registered, the selection change is ignored.
        /// </summary>
        void _toolExplorerUI_SelectedViewChanged(IView view)
        {
            var toolDesignViewController = (ToolDesignViewController)ToolKitApplication.Singleton.GetService(typeof(ToolDesignViewController));
            if (toolDesignViewController != null)
            {
                toolDesignViewController.ActivateDesignView(view);
            }
        }

        /// <summary>
        /// Both explorers raise EditPageRequested into this handler, which opens the given page of
        /// the given view in the design view controller when one is registered.
        /// </summary>
        private void EditPageRequested(IView view, Page page)
        {
            var toolDesignViewController = (ToolDesignViewController)ToolKitApplication.Singleton.GetService(typeof(ToolDesignViewController));
            if (toolDesignViewController != null)
            {
                toolDesignViewController.GoToPage(view, page);
            }
        }
    }
}
