// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.PropertyDescriptorPropertyModel (not
// served): the model of one property of one object, read and written through its PropertyDescriptor.
using System;
using System.ComponentModel;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public class PropertyDescriptorPropertyModel : CachedPropertyModelBase
    {
        private readonly object _target;
        private readonly PropertyDescriptor _propertyDescriptor;

        public PropertyDescriptorPropertyModel(object target, PropertyDescriptor propertyDescriptor)
        {
            _target = target;
            _propertyDescriptor = propertyDescriptor ?? throw new ArgumentNullException(nameof(propertyDescriptor));
        }

        public override string Name
        {
            get { return _propertyDescriptor.Name; }
        }

        public override object Target
        {
            get { return _target; }
        }

        public override object Value
        {
            get { return _propertyDescriptor.GetValue(_target); }
            set
            {
                _propertyDescriptor.SetValue(_target, value);
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
