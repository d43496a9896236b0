using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for ChartOrientationEditor.xaml
    /// </summary>
    public partial class ChartOrientationEditor : UserControl
    {
        public ChartOrientationEditor()
        {
            InitializeComponent();
        }
    }
    
    /// <summary>
    /// This object wraps the orientation properties of a <see cref="LookupTable3DChartDescriptor"/> category
    /// in another object so that we can easily hookup WPF bindings
    /// </summary>
    public class ChartOrientationEditorViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Values are read and written through the category's child property models, not the
        /// descriptor, so one code path serves single and multiple selection.
        /// </summary>
        readonly CategoryEditorModel _categoryEditorModel;

        // The shared chart descriptor object that we'll be listening to for PropertyChanged events
        readonly LookupTable3DChartDescriptor _chartDescriptor;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartOrientationEditorViewModel"/> class.
        /// </summary>
        /// <param name="categoryEditorModel">The category editor model.</param>
        public ChartOrientationEditorViewModel(CategoryEditorModel categoryEditorModel)
        {
            _categoryEditorModel = categoryEditorModel;

            // With several charts selected, Pitch is a MergedPropertyModel whose Target is an
            // object array. Only its first element is listened to, so outside changes are relayed
            // only from the first selected chart.
            if (_categoryEditorModel.Children["Pitch"] is MergedPropertyModel)
            {
                // Cast the single element in target as the shared chart descriptor
                _chartDescriptor = (LookupTable3DChartDescriptor)((object[])((MergedPropertyModel)_categoryEditorModel.Children["Pitch"]).Target)[0];
            }
            else
            {
                // With one chart selected, the property model's Target is the descriptor itself.
                _chartDescriptor = (LookupTable3DChartDescriptor)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Pitch"]).Target;
            }

            // This subscription is what refreshes the sliders when the chart changes elsewhere.
            // Dispose must remove it.
            _chartDescriptor.PropertyChanged += new PropertyChangedEventHandler(_chartDescriptor_PropertyChanged);
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            _chartDescriptor.PropertyChanged -= new PropertyChangedEventHandler(_chartDescriptor_PropertyChanged);
            // Dropping the binding subscriptions makes SignalPropertyChanged do nothing after
            // disposal.
            PropertyChanged = null;
        }

        #endregion

        #region Public Properties

        public double? Pitch
        {
            get
            {
                // A merged Value is null when the selected charts hold different values, and the
                // slider then gets null.
                if (_categoryEditorModel.Children["Pitch"] is MergedPropertyModel)
                {
                    // Get the value from the merged model
                    if (((MergedPropertyModel)_categoryEditorModel.Children["Pitch"]).Value != null)
                    {
                        return (double)((MergedPropertyModel)_categoryEditorModel.Children["Pitch"]).Value;
                    }

                    return null;
                }

                // A single model's Value is unboxed straight to double, so it must hold a non-null
                // double.
                return (double)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Pitch"]).Value;
            }
            // Writing through the property model lets a merged model apply the value to each of
            // its targets.
            set
            {
                // Set the value on the model
                if (_categoryEditorModel.Children["Pitch"] is MergedPropertyModel)
                {
                    ((MergedPropertyModel)_categoryEditorModel.Children["Pitch"]).Value = value;
                }
                else
                {
                    ((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Pitch"]).Value = value;
                }
                // Raised here as well as by the descriptor, so the binding re-reads the value even
                // when only merged targets other than the first changed.
                SignalPropertyChanged("Pitch");
            }
        }

        public double? Yaw
        {
            get 
            {
                if (_categoryEditorModel.Children["Yaw"] is MergedPropertyModel)
                {
                    // Get the value from the merged model
                    if (((MergedPropertyModel)_categoryEditorModel.Children["Yaw"]).Value != null)
                    {
                        return (double)((MergedPropertyModel)_categoryEditorModel.Children["Yaw"]).Value;
                    }

                    return null;
                }

                return (double)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Yaw"]).Value;
            }
            set 
            {
                // Set the value on the model
                if (_categoryEditorModel.Children["Yaw"] is MergedPropertyModel)
                {
                    ((MergedPropertyModel)_categoryEditorModel.Children["Yaw"]).Value = value;
                }
                else
                {
                    ((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["Yaw"]).Value = value;
                }
                SignalPropertyChanged("Yaw");
            }
        }

        public double? ZoomLevel
        {
            get
            {
                if (_categoryEditorModel.Children["ZoomLevel"] is MergedPropertyModel)
                {
                    // Get the value from the merged model
                    if (((MergedPropertyModel)_categoryEditorModel.Children["ZoomLevel"]).Value != null)
                    {
                        return (double)((MergedPropertyModel)_categoryEditorModel.Children["ZoomLevel"]).Value;
                    }

                    return null;
                }

                return (double)((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["ZoomLevel"]).Value;
            }
            set
            {
                // Set the value on the model
                if (_categoryEditorModel.Children["ZoomLevel"] is MergedPropertyModel)
                {
                    ((MergedPropertyModel)_categoryEditorModel.Children["ZoomLevel"]).Value = value;
                }
                else
                {
                    ((PropertyDescriptorPropertyModel)_categoryEditorModel.Children["ZoomLevel"]).Value = value;
                }
                SignalPropertyChanged("ZoomLevel");
            }
        }
        #endregion

        private void _chartDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Descriptor property names pass through unchanged. They refresh a binding only when
            // they match Pitch, Yaw or ZoomLevel.
            SignalPropertyChanged(e.PropertyName);
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
