namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Collections.Generic;
    using System.Linq;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using Obtanix.DataAccess;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// The value source editor of a property grid category: the category's rows are the
    /// properties of one value source (its parameter, its device, whether it maps values), and the
    /// editor works on the value source they belong to.
    /// </summary>
    public class DataModelsValueSourceDescriptorEditorViewModel : ValueSourceDescriptorEditorViewModel
    {
        private readonly DoubleValueSourceDescriptor _descriptor;

        public DataModelsValueSourceDescriptorEditorViewModel(IEnumerable<IDataModel> dataModels)
            : this(GetDescriptor(dataModels))
        {
        }

        private DataModelsValueSourceDescriptorEditorViewModel(DoubleValueSourceDescriptor descriptor)
            : base(descriptor, new FilteredParameterDescriptorEditorViewModel(GetPropertyModel(descriptor, "ParameterName")))
        {
            _descriptor = descriptor;
            PropertyModel = GetPropertyModel(descriptor, "ParameterName");
            InitializeSelectedIndex();
        }

        /// <summary>
        /// The value source's parameter, the property the category is edited through.
        /// </summary>
        public override IPropertyModel PropertyModel { get; }

        public override ValueMappingCollection<string, DoubleValueSourceDescriptor> ValueMappings => _descriptor.ValueMappings;

        public override DeviceName DeviceName
        {
            get => _descriptor.DeviceName;
            set
            {
                _descriptor.DeviceName = value;
                SignalPropertyChanged(nameof(DeviceName));
                SignalPropertyChanged(nameof(UsesMappings));
                SignalPropertyChanged(nameof(AddingMappingsAllowed));
                SignalPropertyChanged(nameof(ValueMappings));
            }
        }

        public override bool UsesMappings
        {
            get => _descriptor.UsesMappings;
            set
            {
                _descriptor.UsesMappings = value;
                InitializeSelectedIndex();
                SignalPropertyChanged(nameof(UsesMappings));
                SignalPropertyChanged(nameof(AddingMappingsAllowed));
                SignalPropertyChanged(nameof(ValueMappings));
            }
        }

        public override bool AddingMappingsAllowed => _descriptor.AddingMappingsAllowed;

        /// <summary>
        /// The value source the rows are properties of.
        /// </summary>
        private static DoubleValueSourceDescriptor GetDescriptor(IEnumerable<IDataModel> dataModels)
        {
            return dataModels.OfType<IPropertyModel>().Select(model => model.Target).OfType<DoubleValueSourceDescriptor>().First();
        }

        private static IPropertyModel GetPropertyModel(DoubleValueSourceDescriptor descriptor, string propertyName)
        {
            return new PropertyDescriptorPropertyModel(descriptor, System.ComponentModel.TypeDescriptor.GetProperties(descriptor)[propertyName]);
        }
    }
}
