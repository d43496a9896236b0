// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.CachedPropertyModelBase (not
// served): a property model whose read-only state can be set from outside (009's
// PlotAutoScalePropertyEditor locks the sibling properties while auto-scale is on).
namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public abstract class CachedPropertyModelBase : PropertyModelBase
    {
        private bool _isValueReadOnly;

        public bool IsValueReadOnly
        {
            get { return _isValueReadOnly; }
            set
            {
                if (_isValueReadOnly != value)
                {
                    _isValueReadOnly = value;
                    OnPropertyChanged(nameof(IsValueReadOnly));
                }
            }
        }
    }
}
