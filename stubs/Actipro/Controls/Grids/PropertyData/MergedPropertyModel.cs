// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.MergedPropertyModel (not served):
// one property of several selected objects. Target is the array of their targets, Values their values;
// Value is the shared value, or null when they differ, and setting it writes every object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public class MergedPropertyModel : CachedPropertyModelBase
    {
        private readonly IList<IPropertyModel> _propertyModels;

        public MergedPropertyModel(IList<IPropertyModel> propertyModels)
        {
            if (propertyModels == null || propertyModels.Count == 0)
            {
                throw new ArgumentException("A merged property model needs at least one property model.", nameof(propertyModels));
            }

            _propertyModels = propertyModels;
        }

        public override string Name
        {
            get { return _propertyModels[0].Name; }
        }

        public override object Target
        {
            get { return _propertyModels.Select(model => model.Target).ToArray(); }
        }

        public override IEnumerable<object> Values
        {
            get { return _propertyModels.Select(model => model.Value).ToList(); }
        }

        public override object Value
        {
            get
            {
                object first = _propertyModels[0].Value;
                return _propertyModels.Skip(1).All(model => Equals(model.Value, first)) ? first : null;
            }
            set
            {
                foreach (IPropertyModel model in _propertyModels)
                {
                    model.Value = value;
                }
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
