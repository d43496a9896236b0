/*
 * Routes requests to show a view, and optionally a page, in the design environment. Online views
 * (or null) become the tool document's current online view and bring the main host window to the
 * front. Any other view goes to the SettingsManagerService, which is looked up from the
 * application singleton on each call. The controller registers itself with that same singleton
 * when it is built and removes the entry in Dispose. ActivateMainForm goes back through
 * ActivateDesignView with the stored current online view.
 */
using System;
using System.Windows;
using Obtanix.ToolKit.Settings;
using Forms = System.Windows.Forms;

namespace Obtanix.ToolKit.Design
{
    public class ToolDesignViewController : IDisposable
    {
        #region Fields

        /// <summary>
        /// Only one of _mainForm and _mainWindow is set, depending on which constructor ran; the
        /// other stays null.
        /// </summary>
        private Forms.Form _mainForm;
        private Window _mainWindow;
        private Obtanix.ToolKit.Tool.ToolDocument _toolDocument;
        private IPagesService _pagesService;
        private IDesignToolsFormService _designToolsFormService;

        #endregion

        #region Constructors

        public ToolDesignViewController(Forms.Form mainForm, IPagesService pagesService, IDesignToolsFormService designToolsFormService, Obtanix.ToolKit.Tool.ToolDocument toolDocument)
        {
            _mainForm = mainForm;
            _toolDocument = toolDocument;
            _pagesService = pagesService;
            _designToolsFormService = designToolsFormService;

            // Other code can reach this controller by its type through the singleton until Dispose
            // removes the entry.
            ToolKitApplication.Singleton.AddService(typeof(ToolDesignViewController), this);
        }

        public ToolDesignViewController(Window mainWindow, IPagesService pagesService, IDesignToolsFormService designToolsFormService, Obtanix.ToolKit.Tool.ToolDocument toolDocument)
        {
            _mainWindow = mainWindow;
            _toolDocument = toolDocument;
            _pagesService = pagesService;
            _designToolsFormService = designToolsFormService;

            ToolKitApplication.Singleton.AddService(typeof(ToolDesignViewController), this);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            ToolKitApplication.Singleton.RemoveService(typeof(ToolDesignViewController), true);
        }

        #endregion

        #region Methods

        public void GoToPage(Obtanix.ToolKit.Tool.IView view, Obtanix.ToolKit.Tool.Page page)
        {
            if (view is Obtanix.ToolKit.Tool.OnlineView)
            {
                // The view is activated before the page change, so the pages service navigates on
                // the view that is now current.
                ActivateDesignView(view);
                _pagesService.GoToPage(page);
            }
            else
            {
                // A view that is not a SettingsView becomes null through the as cast before it
                // reaches the settings manager.
                _designToolsFormService.GetDesignToolsFormController().View = view;
                SettingsManagerService settingsManagerService = (SettingsManagerService)ToolKitApplication.Singleton.GetService(typeof(SettingsManagerService));
                settingsManagerService.ActivateDesignedSettingsEditorToPage(view as SettingsView, page);
            }
            
        }

        public void ActivateDesignView(Obtanix.ToolKit.Tool.IView view)
        {
            // A null view is handled like an online view: the current online view is cleared and
            // the main host is still activated.
            if (view == null || view is Obtanix.ToolKit.Tool.OnlineView)
            {
                _toolDocument.CurrentOnlineView = view as Obtanix.ToolKit.Tool.OnlineView; //set online view to whatever is in the view box right now
                // The WPF window is checked first, so _mainForm is used only when the controller
                // was built with a Form.
                if (_mainWindow != null)
                    _mainWindow.Activate();
                else if (_mainForm != null)
                    _mainForm.Activate();
            }
            else
            {
                SettingsManagerService settingsManagerService = (SettingsManagerService)ToolKitApplication.Singleton.GetService(typeof(SettingsManagerService));
                settingsManagerService.ActivateDesignedSettingsEditor(view as SettingsView);
            }
            
        }

        //This is to properly come out of the settings editor when it has been loaded directly by a component (like the flowviewer for doing a find)
        public void ActivateMainForm()
        {
            // If no online view is current, null is passed and the main host is still brought
            // forward.
            ActivateDesignView(_toolDocument.CurrentOnlineView);
        }

        #endregion
    }
}
