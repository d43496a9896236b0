/*
 * Base view model for editing a double value source descriptor and its list of named value
 * mappings. It turns changes on the descriptor and on a parameter filter view model into change
 * events under its own property names, so bindings to derived values such as DeviceName and
 * UsesMappings refresh. Selecting a mapping index builds a child view model around that mapping's
 * descriptor and disposes the previous child. Subclasses supply the mappings, property model and
 * device name; the protected InitializeSelectedIndex sets the starting selection. Dispose detaches
 * every handler the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary />
	public abstract class ValueSourceDescriptorEditorViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Public methods

        /// <summary />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary />
		public ValueSourceDescriptorEditorViewModel(DoubleValueSourceDescriptor descriptor, FilteredParameterDescriptorEditorViewModel filteredParameterDescriptorEditorViewModel)
		{
            // Both objects are kept for the view model's lifetime, and the handlers attached below
            // are removed only by Dispose.
            _descriptor = descriptor;
			FilteredParameterDescriptorEditorViewModel = filteredParameterDescriptorEditorViewModel;

			// Monitor the parameter filter and signal significant changes
			FilteredParameterDescriptorEditorViewModel.PropertyChanged += FilteredParameterDescriptorEditorViewModel_PropertyChanged;

            // Monitor the value source descriptor
            _descriptor.PropertyChanged += _descriptor_PropertyChanged;
		}

        /// <summary />
        public void Dispose()
        {
            // Dispose of the selected mapping view model to remove its event handlers
            _selectedMappingViewModel?.Dispose();
            // Nulling the field means a second Dispose does not dispose the same child twice.
            _selectedMappingViewModel = null;

            _descriptor.PropertyChanged -= _descriptor_PropertyChanged;

			// Remove the event handlers
            FilteredParameterDescriptorEditorViewModel.PropertyChanged -= FilteredParameterDescriptorEditorViewModel_PropertyChanged;
        }
        #endregion


        #region Non-public properties

        /// <summary />
        public FilteredParameterDescriptorEditorViewModel FilteredParameterDescriptorEditorViewModel { get; }

        /// <summary />
        public string NewMappingName
        {
            get
            {
                return _newMappingName;
            }
            set
            {
                _newMappingName = value;
                SignalPropertyChanged("NewMappingName");
            }
        }

        /// <summary />
        public IEnumerable<Priority> UpdatePriorities
        {
            get
            {
                // Only the User and Service priorities are supported
                var supportedPriorities = new[] {Priority.User, Priority.Service};
                // Filtering the enum's values keeps the result in the enum's value order rather
                // than the order of the supported array.
                return ((Priority[])Enum.GetValues(typeof(Priority))).Where(x => (supportedPriorities.Contains(x)));
            }
        }

        /// <summary />
        public int SelectedMappingIndex
        {
            get
            {
                return _selectedMappingIndex;
            }
            set
            {
                // The index is stored before it is checked, so -1 is kept as the "no selection"
                // value.
                _selectedMappingIndex = value;

                // When there are no mappings or the index is out of range, then set the selected mapping view model to null.
                // Otherwise, get the value of the value mapping at the index and pass the value mapping to the correct 
                // editor view model to handle.
                if (ValueMappings == null || ValueMappings.Count == 0 || _selectedMappingIndex < 0)
                {
                    SelectedMappingViewModel = null;
                }
                else
                {
                    // A fresh PropertyModel wraps the mapping's descriptor so the property-model
                    // editor view model can edit it. Only the lower bound is checked, so the index
                    // must be below Count.
                    var dataModel = new PropertyModel();
                    dataModel.Value = ValueMappings[_selectedMappingIndex].Value;
                    SelectedMappingViewModel = new PropertyModelValueSourceDescriptorEditorViewModel(dataModel);
                }

                SignalPropertyChanged("SelectedMappingIndex");
            }
        }

        /// <summary />
        public PropertyModelValueSourceDescriptorEditorViewModel SelectedMappingViewModel
        {
            get
            {
                return _selectedMappingViewModel;
            }
            private set
            {
                // 916532: Dispose of the previous view model to remove event handlers
                _selectedMappingViewModel?.Dispose();

                // The previous child is disposed before it is replaced, so only the current child
                // stays subscribed.
                _selectedMappingViewModel = value;
                SignalPropertyChanged("SelectedMappingViewModel");
            }
        }

        /// <summary />
        public abstract ValueMappingCollection<string, DoubleValueSourceDescriptor> ValueMappings
        {
            get;
        }

        /// <summary />
        public abstract IPropertyModel PropertyModel
        {
            get;
        }

        /// <summary />
        public abstract DeviceName DeviceName
        {
            get;
            set;
        }

        /// <summary />
        public abstract bool UsesMappings
        {
            get;
            set;
        }

        /// <summary />
        public abstract bool AddingMappingsAllowed
        {
            get;
        }
        #endregion


        #region Non-public methods

        /// <summary />
        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary />
		public bool CanAddMapping()
		{
            // The name text is checked against the descriptor's data type, so a name that type
            // cannot parse is refused.
            return !string.IsNullOrEmpty(NewMappingName) && _descriptor.DataType.CanParse(new Sid.TextValue(NewMappingName));
		}

        /// <summary />
        public void AddMapping()
        {
            // The new mapping is appended, so Count - 1 selects it and builds its editor view
            // model. Clearing the name afterwards makes CanAddMapping false until new text is
            // entered.
            ValueMappings.Add(NewMappingName, new DoubleValueSourceDescriptor());
            SelectedMappingIndex = ValueMappings.Count - 1;
            NewMappingName = null;
        }

        /// <summary />
        public void DeleteMapping()
        {
            // A mapping marked as not deletable is left in place, and the selection stays the
            // same.
            if (ValueMappings[SelectedMappingIndex].CanDelete)
            {
                ValueMappings.RemoveAt(SelectedMappingIndex);
                // After a removal the selection jumps to the first mapping; if none are left, the
                // setter's Count check clears the child view model.
                SelectedMappingIndex = 0;
            }
        }

        /// <summary />
		protected void InitializeSelectedIndex()
		{
            // A value of -1 means no selection and leads to a null child view model.
            SelectedMappingIndex = ((ValueMappings == null) || (ValueMappings.Count < 1)) ? -1 : 0;
		}

        /// <summary />
        private void _descriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A parameter change can alter the device, whether mappings apply, and the mappings
            // themselves, so each is re-raised and the filter view model is told its value
            // changed.
            if (e.PropertyName.Equals("ParameterName"))
            {
                FilteredParameterDescriptorEditorViewModel.SignalValueChanged();
                SignalPropertyChanged("DeviceName");
                SignalPropertyChanged("UsesMappings");
                SignalPropertyChanged("AddingMappingsAllowed");
                SignalPropertyChanged("ValueMappings");
            }
            else if (e.PropertyName.Equals("UsesMappings") || e.PropertyName.Equals("ValueMappings"))
            {
                SignalPropertyChanged("UsesMappings");
                SignalPropertyChanged("AddingMappingsAllowed");
                SignalPropertyChanged("ValueMappings");
            }
            else if (e.PropertyName.Equals("Source"))
            {
                // The descriptor's "Source" change is published here under the name "ValueSource".
                SignalPropertyChanged("ValueSource");
                SignalPropertyChanged("UsesMappings");
                SignalPropertyChanged("AddingMappingsAllowed");
                SignalPropertyChanged("ValueMappings");
            }
            else
            {
                // Any other name is forwarded unchanged.
                SignalPropertyChanged(e.PropertyName);
            }
        }

        /// <summary />
        private void FilteredParameterDescriptorEditorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change on the filter re-raises the same derived properties, whatever property
            // changed.
            SignalPropertyChanged("DeviceName");
            SignalPropertyChanged("UsesMappings");
            SignalPropertyChanged("AddingMappingsAllowed");
            SignalPropertyChanged("ValueMappings");
        }
        #endregion


        #region Non-public variables

        /// <summary />
        private readonly DoubleValueSourceDescriptor _descriptor;

        /// <summary />
        private string _newMappingName;

        /// <summary />
        private int _selectedMappingIndex;

        /// <summary />
        private PropertyModelValueSourceDescriptorEditorViewModel _selectedMappingViewModel;
        #endregion
    }
}
