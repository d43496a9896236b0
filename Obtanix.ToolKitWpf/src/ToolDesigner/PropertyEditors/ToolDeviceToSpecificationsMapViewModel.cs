/*
 * View model for one device's SID specification map. It holds a
 * SidDescriptionToSidDocumentMapViewModel for each existing mapping, plus a separate entry view
 * model with no map that is used to pick a SID for a new mapping. Add turns that pick into a
 * stored map, and DeleteMapping removes a mapping from both the model and the list. It also
 * follows the device's default mapping, and whenever the default or its specification changes it
 * asks the view to check the tool and shows any resulting messages. Dispose detaches every
 * subscription.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using System.Windows.Input;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class ToolDeviceToSpecificationsMapViewModel : IDisposable, INotifyPropertyChanged
    {
        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Fields
        private readonly ToolDeviceToSidSpecificationsMap _toolDeviceToSpecificationsMap;
        /// <summary>
        /// Asked to check the tool whenever the default specification changes.
        /// </summary>
        private readonly BaseView _view;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Cached so the SpecificationChanged handler can be moved off the old default when the
        /// default changes.
        /// </summary>
        private SidDescriptionToSidDocumentMap _defaultSidDescriptionToSidDocumentMap;
        private ToolKit.SidSelection.SidSpecSelectorPropertiesViewModel _sidSpecSelectorPropertiesViewModel;

        // Methods
        public ToolDeviceToSpecificationsMapViewModel(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap, ToolKit.SidSelection.SidSpecSelectorPropertiesViewModel sidSpecSelectorPropertiesViewModel, BaseView view, IUserInteraction userInteraction)
        {
            _view = view;
            _userInteraction = userInteraction;

            _toolDeviceToSpecificationsMap = toolDeviceToSpecificationsMap;
            // Watches for a change of the default mapping; Dispose detaches this handler.
            _toolDeviceToSpecificationsMap.PropertyChanged += ToolDeviceToSpecificationsMapPropertyChanged;

            SidDescriptionToSidDocumentMapViewModels = new ObservableCollection<SidDescriptionToSidDocumentMapViewModel>();
            _sidSpecSelectorPropertiesViewModel = sidSpecSelectorPropertiesViewModel;
            foreach (SidDescriptionToSidDocumentMap sidDescriptionToSidDocumentMap in _toolDeviceToSpecificationsMap.SidDescriptionToSidDocumentMaps)
            {
                // Each mapping view model receives DeleteMapping as its delete callback.
                SidDescriptionToSidDocumentMapViewModels.Add(new SidDescriptionToSidDocumentMapViewModel(_toolDeviceToSpecificationsMap, sidDescriptionToSidDocumentMap, _sidSpecSelectorPropertiesViewModel, new Action<SidDescriptionToSidDocumentMapViewModel>(DeleteMapping), _userInteraction));
            }
            // Entry row with a null map: choosing a SID here fills in its document, and Add then
            // stores it as a mapping.
            this.SidDescriptionToSidDocumentMapViewModel = new SidDescriptionToSidDocumentMapViewModel(_toolDeviceToSpecificationsMap, null, _sidSpecSelectorPropertiesViewModel, new Action<SidDescriptionToSidDocumentMapViewModel>(DeleteMapping), userInteraction);

            _defaultSidDescriptionToSidDocumentMap = _toolDeviceToSpecificationsMap.DefaultSidDescriptionToSidDocumentMap;
            // The default mapping is dereferenced here, so it must be set before construction.
            _defaultSidDescriptionToSidDocumentMap.SpecificationChanged += DefaultSidDescriptionToSidDocumentMapSpecificationChanged;
        }

        public void Dispose()
        {
            _toolDeviceToSpecificationsMap.PropertyChanged -= ToolDeviceToSpecificationsMapPropertyChanged;
            _defaultSidDescriptionToSidDocumentMap.SpecificationChanged -= DefaultSidDescriptionToSidDocumentMapSpecificationChanged;
            // The entry row is disposed too, because it may still be subscribed to the shared
            // selector.
            this.SidDescriptionToSidDocumentMapViewModel.Dispose();
            foreach (SidDescriptionToSidDocumentMapViewModel sidDescriptionToSidDocumentMap in SidDescriptionToSidDocumentMapViewModels)
            {
                sidDescriptionToSidDocumentMap.Dispose();
            }
        }

        // Properties
        public DeviceName Name => _toolDeviceToSpecificationsMap.Name;

        public string Specification
        {
            get
            {
                // Always reflects the current default mapping's specification.
                return _toolDeviceToSpecificationsMap.DefaultSidDescriptionToSidDocumentMap.Specification;
            }
            set
            {
            }
        }

        public bool CanAdd()
        {
            // Adding is possible only after a SID has been chosen in the entry row.
            return this.SidDescriptionToSidDocumentMapViewModel.SidAssigned;
        }

        public void Add()
        {
            // The new map refers to the same document object that the entry row holds.
            SidDescriptionToSidDocumentMap newSidDescriptionToSidDocumentMap = new SidDescriptionToSidDocumentMap(_toolDeviceToSpecificationsMap.Name, this.SidDescriptionToSidDocumentMapViewModel.SidDocument);
            _toolDeviceToSpecificationsMap.SidDescriptionToSidDocumentMaps.Add(newSidDescriptionToSidDocumentMap);
            SidDescriptionToSidDocumentMapViewModels.Add(new SidDescriptionToSidDocumentMapViewModel(_toolDeviceToSpecificationsMap, newSidDescriptionToSidDocumentMap, _sidSpecSelectorPropertiesViewModel, new Action<SidDescriptionToSidDocumentMapViewModel>(DeleteMapping), _userInteraction));
            // Clearing leaves the entry row without a map, so its next selection creates a fresh
            // one. InvalidateRequerySuggested then makes command bindings recheck CanAdd and
            // CanDelete.
            this.SidDescriptionToSidDocumentMapViewModel.ClearSidDescriptionToSidDocumentMap();
            CommandManager.InvalidateRequerySuggested();
        }

        public ObservableCollection<SidDescriptionToSidDocumentMapViewModel> SidDescriptionToSidDocumentMapViewModels { get; }

        public SidDescriptionToSidDocumentMapViewModel SidDescriptionToSidDocumentMapViewModel { get; }

        private void DeleteMapping(SidDescriptionToSidDocumentMapViewModel mapping)
        {
            // Removes from the model first, then from the bound list, and requeries commands so
            // CanDelete reflects the new count.
            _toolDeviceToSpecificationsMap.SidDescriptionToSidDocumentMaps.Remove(mapping.SidDescriptionToSidDocumentMap);
            SidDescriptionToSidDocumentMapViewModels.Remove(mapping);
            CommandManager.InvalidateRequerySuggested();
        }

        private void ToolDeviceToSpecificationsMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DefaultSidDescriptionToSidDocumentMap"))
            {
                // The handler moves from the old default to the new one, so only the current
                // default's specification changes are tracked.
                _defaultSidDescriptionToSidDocumentMap.SpecificationChanged -= DefaultSidDescriptionToSidDocumentMapSpecificationChanged;
                _defaultSidDescriptionToSidDocumentMap = _toolDeviceToSpecificationsMap.DefaultSidDescriptionToSidDocumentMap;
                _defaultSidDescriptionToSidDocumentMap.SpecificationChanged += DefaultSidDescriptionToSidDocumentMapSpecificationChanged;
                // Runs the check right away, since changing the default also changes the effective
                // specification.
                DefaultSidDescriptionToSidDocumentMapSpecificationChanged(_defaultSidDescriptionToSidDocumentMap);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Specification"));
            }
        }

        private void DefaultSidDescriptionToSidDocumentMapSpecificationChanged(SidDescriptionToSidDocumentMap changed)
        {
            // A fresh message collector is used for each check, and the dialog opens only when
            // DisplayMessages is true.
            UserMessagesViewModel userMessagesViewModel = new UserMessagesViewModel(_view);
            _view.DefaultSidSpecificationChanged(_toolDeviceToSpecificationsMap, userMessagesViewModel);
            if (userMessagesViewModel.DisplayMessages)
            {
                _userInteraction.ShowDialog(userMessagesViewModel);
            }
        }
    }
}
