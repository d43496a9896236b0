/*
 * Edits one SidDescriptionToSidDocumentMap entry of a device's ToolDeviceToSidSpecificationsMap.
 * It exposes the entry's specification, its default status and the image keys that depend on that
 * status, plus commands to make it default or to delete it. A SID is chosen through a
 * SidSpecSelectorPropertiesViewModel that other entries also use, so this object listens to that
 * selector's CurrentSelectionChanged only while a selection is in progress. When a selection
 * arrives, SidSelected writes the chosen document into the map, creating a new map if the entry
 * held none. The owner map's PropertyChanged is also watched, and Dispose removes both
 * subscriptions.
 */
using System;
using Obtanix.DataAccess;
using System.ComponentModel;
using Obtanix.ToolKit.SidSelection;
using Obtanix.Sid;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class SidDescriptionToSidDocumentMapViewModel : IDisposable, INotifyPropertyChanged
    {
        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Fields
        private readonly ToolDeviceToSidSpecificationsMap _toolDeviceToSpecificationsMap;
        /// <summary>
        /// Owner-supplied callback that removes this entry; Delete does nothing but invoke it with
        /// this instance.
        /// </summary>
        private readonly Action<SidDescriptionToSidDocumentMapViewModel> _deleteRequested;
        /// <summary>
        /// Backing field for SelectingSid; its setter also attaches and detaches the selector
        /// handler.
        /// </summary>
        private bool _selectingSid;
        private readonly IUserInteraction _userInteraction;

        // Methods
        public SidDescriptionToSidDocumentMapViewModel(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap, SidDescriptionToSidDocumentMap sidDescriptionToSidDocumentMap, SidSpecSelectorPropertiesViewModel sidSpecSelectorPropertiesViewModel, Action<SidDescriptionToSidDocumentMapViewModel> deleteRequested, IUserInteraction userInteraction)
        {
            _toolDeviceToSpecificationsMap = toolDeviceToSpecificationsMap;
            // Keeps IsDefault and the image keys current when another entry becomes the default;
            // Dispose removes this handler.
            _toolDeviceToSpecificationsMap.PropertyChanged += ToolDeviceToSpecificationsMapPropertyChanged;
            _deleteRequested = deleteRequested;
            _userInteraction = userInteraction;

            // The owning device view model passes null here for its new-entry row, and SidSelected
            // then creates a map on the first selection.
            SidDescriptionToSidDocumentMap = sidDescriptionToSidDocumentMap;
            SidSpecSelectorPropertiesViewModel = sidSpecSelectorPropertiesViewModel;
        }

        public void Dispose()
        {
            _toolDeviceToSpecificationsMap.PropertyChanged -= ToolDeviceToSpecificationsMapPropertyChanged;
            // Removing a handler that was never added has no effect, so Dispose works whether or
            // not a selection is in progress.
            SidSpecSelectorPropertiesViewModel.CurrentSelectionChanged -= SidSelected;
        }

        // Properties
        public SidDescriptionToSidDocumentMap SidDescriptionToSidDocumentMap { get; private set; }

        public string Specification
        {
            get
            {
                // Returns null once ClearSidDescriptionToSidDocumentMap has run.
                return SidDescriptionToSidDocumentMap?.Specification;
            }
            set
            {
                // The handler is attached before the assignment below, so a change notification
                // raised by assigning CurrentSelection can reach SidSelected.
                SidSpecSelectorPropertiesViewModel.CurrentSelectionChanged += SidSelected;
                // Becomes null when no entry in PropertiesList matches the given value.
                SidSpecSelectorPropertiesViewModel.CurrentSelection = GetSidFileProperties(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Specification"));
            }
        }

        public string ImageResourceKey
        {
            get
            { 
                return (IsDefault ? "CheckBoxTreeXAML" : "UncheckedCheckBoxTreeXAML");
            }
        }

        public string ImageAutomationId
        {
            get
            {
                return (IsDefault ? "_checked" : "_unchecked");
            }
        }

        public bool IsDefault
        {
            get
            {
                // Reference equality: a different map object with identical contents does not
                // count as the default.
                return (ReferenceEquals(_toolDeviceToSpecificationsMap.DefaultSidDescriptionToSidDocumentMap, SidDescriptionToSidDocumentMap));
            }
        }

        public SidSpecSelectorPropertiesViewModel SidSpecSelectorPropertiesViewModel { get; }

        public bool SelectingSid
        {
            get => _selectingSid;
            set
            {
                // Detaches on every false assignment, even when the value is already false, so the
                // shared selector stops driving this entry once selection ends.
                if (!value)
                {
                    SidSpecSelectorPropertiesViewModel.CurrentSelectionChanged -= SidSelected;
                }
                if (_selectingSid != value)
                {
                    _selectingSid = value;
                    if (_selectingSid)
                    {
                        // Preselects the row for the current document's specification before
                        // subscribing, so this preselection is not handled as a user choice.
                        SidSpecSelectorPropertiesViewModel.CurrentSelection = GetSidFileProperties(SidDescriptionToSidDocumentMap?.SidDocument?.Specification);
                        SidSpecSelectorPropertiesViewModel.CurrentSelectionChanged += SidSelected;
                    }
                    NotifyPropertyChanged("SelectingSid");
                }
            }
        }

        public bool SidAssigned { get { return SidDescriptionToSidDocumentMap?.SidDocument != null; } }

        public ISidDocument SidDocument { get { return SidDescriptionToSidDocumentMap?.SidDocument; } }

        public void ClearSidDescriptionToSidDocumentMap()
        {
            // With the map null, the next SidSelected builds a fresh map instead of changing the
            // one Add has just stored.
            SidDescriptionToSidDocumentMap = null;
            NotifyPropertyChanged("SidDescriptionToSidDocumentMap");
            NotifyPropertyChanged("SidAssigned");
            NotifyPropertyChanged("Specification");
        }

        private SidFileProperties GetSidFileProperties(string specification)
        {
            SidFileProperties result = null;

            // Linear, case-insensitive ordinal search where the first match wins; for example
            // "abc" matches "ABC". A null specification never matches, so the result stays null.
            foreach (var property in SidSpecSelectorPropertiesViewModel.PropertiesList)
            {
                if (property.Specification.Equals(specification, StringComparison.OrdinalIgnoreCase))
                {
                    result = property;
                    break;
                }
            }
            return result;
        }

        public bool CanMakeDefault()
        {
            // Only an entry that holds a document may become the default.
            return (SidDescriptionToSidDocumentMap.SidDocument != null);
        }

        public void MakeDefault()
        {
            // Notifies its own bindings here; the other entries refresh through
            // ToolDeviceToSpecificationsMapPropertyChanged when the owner map reports the change.
            _toolDeviceToSpecificationsMap.DefaultSidDescriptionToSidDocumentMap = SidDescriptionToSidDocumentMap;
            NotifyPropertyChanged("IsDefault");
            NotifyPropertyChanged("ImageResourceKey");
            NotifyPropertyChanged("ImageAutomationId");
        }


        public bool CanDelete()
        {
            // At least one mapping must remain: with a single entry, Count > 1 is false and
            // deletion is refused.
            return (_toolDeviceToSpecificationsMap.SidDescriptionToSidDocumentMaps.Count > 1);
        }

        public void Delete()
        {
            _deleteRequested(this);
        }

        private void SidSelected(bool validSelection)
        {
            // A valid selection sets SelectingSid to false, which also detaches this handler; an
            // invalid one keeps selection open and the handler attached.
            SelectingSid = !validSelection;
            // Wait is paired with StopWaiting in finally, so the wait state ends even when
            // assignment throws.
            _userInteraction.Wait();
            try
            {
                // A null document leaves the map and its notifications unchanged.
                if (SidSpecSelectorPropertiesViewModel.SidDocument != null)
                {
                    if (SidDescriptionToSidDocumentMap == null)
                    {
                        // New-entry case: the first selection creates a map named after the
                        // device.
                        SidDescriptionToSidDocumentMap = new SidDescriptionToSidDocumentMap(_toolDeviceToSpecificationsMap.Name, SidSpecSelectorPropertiesViewModel.SidDocument);
                    }
                    else
                    {
                        SidDescriptionToSidDocumentMap.SidDocument = SidSpecSelectorPropertiesViewModel.SidDocument;
                    }
                    NotifyPropertyChanged("Specification");
                    NotifyPropertyChanged("SidAssigned");
                    NotifyPropertyChanged("SidDocument");
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown.
                _userInteraction.DisplayError("SID Selection Error", "Error selecting SID: " + ex.Message);
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        private void ToolDeviceToSpecificationsMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the default entry affects this object's default flag and image
            // keys.
            if (e.PropertyName.Equals("DefaultSidDescriptionToSidDocumentMap"))
            {
                NotifyPropertyChanged("ImageResourceKey");
                NotifyPropertyChanged("ImageAutomationId");
                NotifyPropertyChanged("IsDefault");
            }
        }
    }
}
