// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.PropertyModelBase (not served): the
// common part of the property models: name, parent, children, selection, editor, and change notice.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public abstract class PropertyModelBase : IPropertyModel, INotifyPropertyChanged
    {
        private bool _isSelected;

        protected PropertyModelBase()
        {
            Children = new DataModelCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string Name
        {
            get { return null; }
        }

        public IDataModel Parent { get; internal set; }

        public DataModelCollection Children { get; }

        public abstract object Target { get; }

        public abstract object Value { get; set; }

        public virtual IEnumerable<object> Values
        {
            get { return new[] { Value }; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public PropertyEditor ValuePropertyEditor { get; set; }

        /// <summary>Tells bindings to read the value again (and, for Structure, the children).</summary>
        public virtual void Refresh(PropertyRefreshReason reason)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            if (reason == PropertyRefreshReason.Structure)
            {
                OnPropertyChanged(nameof(Children));
            }
        }

        /// <summary>Raised when the value is set (not when it is only refreshed); the grid handles it.</summary>
        internal event EventHandler ValueChanged;

        private protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (propertyName == nameof(Value))
            {
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
