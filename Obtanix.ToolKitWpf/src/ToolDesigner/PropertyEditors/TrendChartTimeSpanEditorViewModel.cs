/*
 * Splits a trend chart time span into Days, Hours, Minutes, Seconds and Milliseconds properties
 * for an editor to bind to. The span lives either in a DataLogOptions object or in the "TimeSpan"
 * entry of a property grid category, depending on which constructor built the view model. Each
 * component setter rebuilds the whole span from the current value with one field replaced, writes
 * it back, and raises change events. With the category constructor, the view model also listens to
 * the chart descriptor and re-raises every component when its TimeSpan changes. Dispose must be
 * called to detach that handler.
 */
using System;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class TrendChartTimeSpanEditorViewModel: INotifyPropertyChanged, IDisposable
    {
        #region Event handlers
        /// <summary />
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region Non-public variables

        /// <summary />
        private readonly CategoryEditorModel _categoryEditorModel;

        /// <summary />
        private readonly DataLogOptions _dataLogOptions;

        /// <summary />
        private readonly TrendChartDescriptor _chartDescriptor;
        #endregion

        #region Public methods

        /// <summary />
        public TrendChartTimeSpanEditorViewModel(CategoryEditorModel categoryEditorModel)
        {
            _categoryEditorModel = categoryEditorModel;
            // The "Pitch" child is checked first; when it is a merged model, its target is an
            // object array and the first element is the descriptor that gets watched.
            var merged = _categoryEditorModel.Children["Pitch"] as MergedPropertyModel;
            if (merged != null)
            {
                _chartDescriptor = (TrendChartDescriptor)((object[])merged.Target)[0];
            }
            else
            {
                // Without a merged "Pitch" entry, the "TimeSpan" child supplies the descriptor:
                // the first merged target if it is merged, otherwise the single target of a plain
                // property model.
                merged = _categoryEditorModel.Children["TimeSpan"] as MergedPropertyModel;
                if (merged != null)
                    _chartDescriptor = (TrendChartDescriptor)((object[])merged.Target)[0];
                else
                    _chartDescriptor = (TrendChartDescriptor)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["TimeSpan"]).Target;
            }

            // The descriptor holds this handler, and so keeps the view model reachable, until
            // Dispose removes it.
            _chartDescriptor.PropertyChanged += _chartDescriptor_PropertyChanged;
        }

        /// <summary />
        public void Dispose()
        {
            // The descriptor is null when the view model was built from DataLogOptions, because
            // that constructor subscribes to nothing.
            if (_chartDescriptor != null)
                _chartDescriptor.PropertyChanged -= _chartDescriptor_PropertyChanged;
            // Clearing the event drops every outside listener, so none is called after disposal.
            PropertyChanged = null;
        }
        #endregion

        #region Non-public methods
        /// <summary />
        public TrendChartTimeSpanEditorViewModel(DataLogOptions dataLogOptions) => _dataLogOptions = dataLogOptions;

        #endregion

        #region Non-public properties
        /// <summary />
        private TimeSpan? TrendChartTimeSpan
        {
            get
            {
                // The options constructor leaves the category model null, so options must be
                // checked first.
                if (_dataLogOptions != null)
                {
                    return _dataLogOptions.TimeSpan;
                }

                // A merged model's value is passed on as a nullable span, while a plain model's
                // value is unboxed to TimeSpan and so must not be null.
                var merged = _categoryEditorModel.Children["TimeSpan"] as MergedPropertyModel;
                return (merged != null)
                    ? (TimeSpan?)merged.Value
                    : (TimeSpan)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["TimeSpan"]).Value;
            }

            set
            {
                if (_dataLogOptions != null)
                {
                    // The options hold a non-nullable span, so the value written here must not be
                    // null.
                    _dataLogOptions.TimeSpan = value.Value;
                }
                else
                {
                    var merged = _categoryEditorModel.Children["TimeSpan"] as MergedPropertyModel;
                    if (merged != null)
                        merged.Value = value;
                    else
                        ((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["TimeSpan"]).Value = value;
                }

                // This raises "TimeSpan" on the view model itself; each component setter raises
                // its own name after this call.
                SignalPropertyChanged("TimeSpan");
            }
        }

        /// <summary />
        public int Days
        {
            get
            {
                // Reading any component needs a non-null current span.
                return TrendChartTimeSpan.Value.Days;
            }
            set
            {
                TrendChartTimeSpan = new TimeSpan(value, TrendChartTimeSpan.Value.Hours, TrendChartTimeSpan.Value.Minutes, TrendChartTimeSpan.Value.Seconds, TrendChartTimeSpan.Value.Milliseconds);
                SignalPropertyChanged("Days");
            }
        }

        /// <summary />
        public int Hours
        {
            get
            {
                return TrendChartTimeSpan.Value.Hours;
            }
            set
            {
                // The TimeSpan constructor normalizes its fields. With a current span of
                // 1.02:03:04.005, setting 25 gives new TimeSpan(1, 25, 3, 4, 5), which becomes
                // 2.01:03:04.005.
                TrendChartTimeSpan = new TimeSpan(TrendChartTimeSpan.Value.Days, value, TrendChartTimeSpan.Value.Minutes, TrendChartTimeSpan.Value.Seconds, TrendChartTimeSpan.Value.Milliseconds);
                SignalPropertyChanged("Hours");
            }
        }

        /// <summary />
        public int Minutes
        {
            get
            {
                return TrendChartTimeSpan.Value.Minutes;
            }
            set
            {
                // Minutes above 59 carry into hours in the same way; setting 90 adds one hour and
                // thirty minutes.
                TrendChartTimeSpan = new TimeSpan(TrendChartTimeSpan.Value.Days, TrendChartTimeSpan.Value.Hours, value, TrendChartTimeSpan.Value.Seconds, TrendChartTimeSpan.Value.Milliseconds);
                SignalPropertyChanged("Minutes");
            }
        }

        /// <summary />
        public int Seconds
        {
            get
            {
                return TrendChartTimeSpan.Value.Seconds;
            }
            set
            {
                TrendChartTimeSpan = new TimeSpan(TrendChartTimeSpan.Value.Days, TrendChartTimeSpan.Value.Hours, TrendChartTimeSpan.Value.Minutes, value, TrendChartTimeSpan.Value.Milliseconds);
                SignalPropertyChanged("Seconds");
            }
        }

        /// <summary />
        public int Milliseconds
        {
            get
            {
                return TrendChartTimeSpan.Value.Milliseconds;
            }
            set
            {
                // Milliseconds above 999 carry into seconds through the TimeSpan constructor.
                TrendChartTimeSpan = new TimeSpan(TrendChartTimeSpan.Value.Days, TrendChartTimeSpan.Value.Hours, TrendChartTimeSpan.Value.Minutes, TrendChartTimeSpan.Value.Seconds, value);
                SignalPropertyChanged("Milliseconds");
            }
        }
        #endregion

        #region Non-public methods

        /// <summary />
        private void _chartDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the descriptor's "TimeSpan" change is handled; other property names are
            // ignored.
            switch (e.PropertyName)
            {
                case "TimeSpan":
                    // Every component is re-raised because an outside change to the span may alter
                    // any of them.
                    SignalPropertyChanged("TrendChartTimeSpan");
                    SignalPropertyChanged("Days");
                    SignalPropertyChanged("Hours");
                    SignalPropertyChanged("Minutes");
                    SignalPropertyChanged("Seconds");
                    SignalPropertyChanged("Milliseconds");

                    break;
            }
        }

        /// <summary />
        protected void SignalPropertyChanged(string propertyName)
        {
            // Nothing happens when no listener is attached, including after Dispose has cleared
            // the event.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
