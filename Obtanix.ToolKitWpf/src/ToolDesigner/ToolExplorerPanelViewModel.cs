/*
 * Feeds the tool explorer panel's property grid and owns the tool tree view model. It keeps a list
 * of SelectionService instances, one of which is current, and listens to a single
 * ToolKitSelectionService whose selections become SelectedObjects. The grid state (SelectedObject,
 * SelectedObjects, PropertiesSite) is rebuilt whenever the tool kit selection changes or
 * UpdateCurrentSelectionService is called. A SelectionChanged from a registered service only
 * switches which service is current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.ToolTree;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public class ToolExplorerPanelViewModel : INotifyPropertyChanged, IDisposable
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        private object _selectedObject;
        private object[] _selectedObjects;
        private ISite _propertiesSite;
        private readonly List<SelectionService> _selectionServices = new List<SelectionService>();
        private readonly ToolTreeViewModel _toolTreeViewModel;
        private readonly ToolKitSelectionService _toolKitSelectionService;
        private SelectionService _currentSelectionService;

        public ToolExplorerPanelViewModel(ToolTreeFactory toolTreeFactory, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
        {
            _toolKitSelectionService = selectionService;
            _toolTreeViewModel = new ToolTreeViewModel(toolTreeFactory, selectionService, userInteraction);
            // This assigns rather than adds, so it replaces whatever single handler the tool kit
            // selection service held; Dispose sets it back to null.
            _toolKitSelectionService.SelectionChanged = ToolKitSelectionServiceSelectionChanged;
        }

        public void Dispose()
        {
            foreach (var service in _selectionServices)
            {
                service.SelectionChanged -= OnSelectionChanged;
            }
            _selectionServices.Clear();
            _toolKitSelectionService.SelectionChanged = null;
            _toolTreeViewModel.Dispose();
        }

        public void AddSelectionService(IServiceProvider serviceProvider)
        {
            var service = (SelectionService)serviceProvider.GetService(typeof(SelectionService));
            // Duplicate registrations are ignored, so repeated calls subscribe the handler only
            // once.
            if (_selectionServices.Contains(service))
            {
                return;
            }
            // The first service registered becomes current and the grid is refreshed at once;
            // later services become current only when they raise SelectionChanged.
            if (_selectionServices.Count == 0)
            {
                UpdateCurrentSelectionService(service);
            }
            _selectionServices.Add(service);
            service.SelectionChanged += OnSelectionChanged; 
        }

        public void RemoveSelectionService(IServiceProvider serviceProvider)
        {
            var service = (SelectionService)serviceProvider.GetService(typeof(SelectionService));
            // Removing a service that is not in the list does nothing; the current service is left
            // unchanged.
            _selectionServices.Remove(service);
        }

        public void UpdateCurrentSelectionService(SelectionService selectionService)
        {
            // Records the service as current before SetSelectedControls reads it to build the
            // properties site.
            OnSelectionChanged(selectionService);
            SetSelectedControls();
        }

        public ToolTreeViewModel ToolTreeViewModel
        {
            get { return _toolTreeViewModel; }
        }

        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                _selectedObject = value;
                SignalPropertyChanged("SelectedObject");
            }
        }

        public object[] SelectedObjects
        {
            get { return _selectedObjects; }
            set
            {
                _selectedObjects = value;
                SignalPropertyChanged("SelectedObjects");
            }
        }

        public ISite PropertiesSite
        {
            get { return _propertiesSite; }
            set
            {
                _propertiesSite = value;
                SignalPropertyChanged("PropertiesSite");
            }
        }

        public void SetToolKitSelectionService(ToolKitSelectionService selectionService)
        {
            _toolTreeViewModel.SetToolKitSelectionService(selectionService);
        }

        // Protected and Private Methods
        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnSelectionChanged(SelectionService selectionService)
        {
            _currentSelectionService = selectionService;
        }
        private void SetSelectedControls()
        {
            // SelectedObject is cleared so the grid is driven by SelectedObjects alone.
            SelectedObject = null;
            SelectedObjects = _toolKitSelectionService.CurrentSelections;
            // A new site is created on every refresh; with no current service, both arguments are
            // null.
            PropertiesSite = new PropertyGridSite(_currentSelectionService?.ServiceProvider, _currentSelectionService?.PagesViewModel);
        }

        public void SynchronizeToolTreeWithCurrentSelections()
        {
            _toolKitSelectionService.SynchronizeToolTreeWithCurrentSelections();
        }

        /// <summary>
        /// Refreshes on each tool kit selection change, whichever SelectionService is current.
        /// </summary>
        private void ToolKitSelectionServiceSelectionChanged()
        {
            SetSelectedControls();
        }

    }
}
