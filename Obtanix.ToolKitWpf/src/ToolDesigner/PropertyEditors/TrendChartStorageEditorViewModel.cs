/*
 * Exposes a trend chart category's storage settings for binding: capacity, file name, an
 * unlimited-capacity switch and whether a data-log file is used. Capacity and FileName are read
 * and written through the category's child property models. They take the merged path when the
 * child is a MergedPropertyModel and the single-property path otherwise. The constructor also
 * picks one TrendChartDescriptor and listens to its PropertyChanged, relaying its changes and
 * refreshing the flags derived from them. Dispose detaches that handler and drops every
 * subscriber.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System;
    using System.ComponentModel;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using Obtanix.ToolKit.Tool;

    public class TrendChartStorageEditorViewModel : INotifyPropertyChanged, IDisposable
    {
        readonly CategoryEditorModel _categoryEditorModel;
        /// <summary>
        /// Local state, not derived on each read: switching it on with an empty file name keeps it
        /// true until the descriptor reports a FileName change.
        /// </summary>
        bool _useDataLogFileStorage;
        /// <summary>
        /// With a merged child this is only the first selected chart, so relayed change events come
        /// from that chart alone.
        /// </summary>
        private readonly TrendChartDescriptor _chartDescriptor;

        public event PropertyChangedEventHandler PropertyChanged;

        public TrendChartStorageEditorViewModel(CategoryEditorModel categoryEditorModel)
        {
            _categoryEditorModel = categoryEditorModel;

            // Prefers the Pitch child to find the chart. For a merged model, Target is cast to an
            // object array and element 0 is taken.
            var pitchProperty = _categoryEditorModel.Children["Pitch"] as MergedPropertyModel;

            if (pitchProperty != null)
            {
                _chartDescriptor = (TrendChartDescriptor)((object[])pitchProperty.Target)[0];
            }
            else
            {
                var capacityProperty = _categoryEditorModel.Children["Capacity"] as MergedPropertyModel;

                if (capacityProperty != null)
                {
                    _chartDescriptor = (TrendChartDescriptor)((object[])capacityProperty.Target)[0];
                }
                else
                {
                    // With neither child merged, the single target of the Capacity child is taken
                    // as the chart.
                    _chartDescriptor = (TrendChartDescriptor)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Capacity"]).Target;                    
                }
            }
            
            _chartDescriptor.PropertyChanged += _chartDescriptor_PropertyChanged;
            
            // The initial flag is true only when the chart already has a non-empty file name.
            _useDataLogFileStorage = !string.IsNullOrEmpty(_chartDescriptor.FileName);
        }

        public void Dispose()
        {
            _chartDescriptor.PropertyChanged -= _chartDescriptor_PropertyChanged;
            // Setting the event to null drops all subscribers, so nothing is notified from this
            // object after disposal.
            PropertyChanged = null;
        }

        public bool UseDataLogFileStorage
        {
            get { return _useDataLogFileStorage; }
            set
            {
                // Switching off also writes an empty FileName through the property model.
                // Switching on leaves FileName as it is.
                _useDataLogFileStorage = value;

                if (!_useDataLogFileStorage)
                {
                    FileName = string.Empty;                    
                }

                SignalPropertyChanged("UseDataLogFileStorage");
            }
        }

        public TimeSpan? Capacity
        {
            get
            {
                var capacityProperty = _categoryEditorModel.Children["Capacity"] as MergedPropertyModel;

                if (capacityProperty != null)
                {
                    // A null merged Value gives a null capacity; any other value is unboxed to
                    // TimeSpan.
                    return capacityProperty.Value != null ? (TimeSpan?)capacityProperty.Value : null;
                }

                // On the single-property path, a value that is returned is never null.
                return (TimeSpan)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Capacity"]).Value;
            }
            set
            {
                var capacityProperty = _categoryEditorModel.Children["Capacity"] as MergedPropertyModel;

                if (capacityProperty != null)
                {
                    capacityProperty.Value = value;
                }
                else
                {
                    ((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Capacity"]).Value = value;
                }

                SignalPropertyChanged("Capacity");
            }
        }

        public string FileName
        {
            get
            {
                var fileNameProperty = _categoryEditorModel.Children["FileName"] as MergedPropertyModel;

                if (fileNameProperty != null)
                {
                    return fileNameProperty.Value as string;
                }

                return ((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["FileName"]).Value as string;
            }
            set
            {
                var fileNameProperty = _categoryEditorModel.Children["FileName"] as MergedPropertyModel;

                if (fileNameProperty != null)
                {
                    fileNameProperty.Value = value;
                }
                else
                {
                    var property = ((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["FileName"]);

                    if(property != null)
                    {
                        property.Value = value;                            
                    }
                }

                SignalPropertyChanged("FileName");
            }
        }

        public bool UnlimitedCapacity
        {
            // True only for exactly TimeSpan.MaxValue. A null Capacity reads as false, because
            // lifted equality with a non-null value is false.
            get { return Capacity == TimeSpan.MaxValue; }
            set
            {
                // Switching off resets the capacity to a fixed 20 minutes instead of restoring the
                // earlier value: MaxValue becomes 00:20:00.
                Capacity = value ? TimeSpan.MaxValue : new TimeSpan(0, 20, 0);
                SignalPropertyChanged("UnlimitedCapacity");
            }
        }

        /// <summary>
        /// Relays each descriptor change under its own name and refreshes the flags derived from
        /// it. For example, clearing the file name elsewhere turns UseDataLogFileStorage off and
        /// notifies it.
        /// </summary>
        void _chartDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(e.PropertyName);
            
            if(e.PropertyName == "Capacity")
            {
                SignalPropertyChanged("UnlimitedCapacity");
            }

            if (e.PropertyName == "FileName")
            {
                _useDataLogFileStorage = !string.IsNullOrEmpty(_chartDescriptor.FileName);
                SignalPropertyChanged("UseDataLogFileStorage");
            }
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            // Copying to a local makes the null check and the call use the same subscriber list.
            var propertyChanged = PropertyChanged;

            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
