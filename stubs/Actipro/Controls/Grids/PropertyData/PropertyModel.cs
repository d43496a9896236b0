// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.PropertyModel (not served): a
// free-standing model that just holds the value given to it (009's ValueSourceDescriptorEditorViewModel
// wraps a mapping value in one).
namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public class PropertyModel : CachedPropertyModelBase
    {
        private object _value;

        public override object Target
        {
            get { return null; }
        }

        public override object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
