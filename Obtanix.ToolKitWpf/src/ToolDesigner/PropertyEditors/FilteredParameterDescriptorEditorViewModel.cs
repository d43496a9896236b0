/*
 * Wraps an IPropertyModel for the filtered parameter editor. It exposes Value with change
 * notification and picks the object that supplies services and compatible type filtering. For a
 * MergedPropertyModel, which represents several selected targets, the first merged target is used
 * for both.
 */
using System;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.ViewModels;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class FilteredParameterDescriptorEditorViewModel : INotifyPropertyChanged
    {
        #region Fields

        private readonly IPropertyModel _propertyModel;

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public FilteredParameterDescriptorEditorViewModel(IPropertyModel propertyModel)
        {
            _propertyModel = propertyModel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads and writes go straight to the property model with no caching. The setter raises
        /// PropertyChanged after the write.
        /// </summary>
        public Object Value
        {
            get { return _propertyModel.Value; }
            set
            {
                _propertyModel.Value = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }

        }

        /// <summary>
        /// Lets callers refresh bindings when the model's value has changed from somewhere other
        /// than this setter.
        /// </summary>
        public void SignalValueChanged()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Value"));
        }

        /// <summary>
        /// Uses a direct cast, so it throws InvalidCastException when the chosen target does not
        /// implement IServiceProvider.
        /// </summary>
        public IServiceProvider GetServiceProvider()
        {
            if (_propertyModel is MergedPropertyModel)
                return (IServiceProvider)PropertyModelService.GetMergedPropertyTargets(_propertyModel)[0];
            else
                return (IServiceProvider)_propertyModel.Target;
        }

        /// <summary>
        /// Checked in order: the first merged target, then the value itself if it implements the
        /// interface, and otherwise the plain target.
        /// </summary>
        public ICompatibleTypesFilterProvider GetCompatibleTypesFilterProvider()
        {
            if (_propertyModel is MergedPropertyModel)
                return (ICompatibleTypesFilterProvider)PropertyModelService.GetMergedPropertyTargets(_propertyModel)[0];
            else if (_propertyModel.Value is ICompatibleTypesFilterProvider)
                return (ICompatibleTypesFilterProvider)_propertyModel.Value;
            else
                return (ICompatibleTypesFilterProvider)_propertyModel.Target;
        }

        #endregion
    }
}
