using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class PageFolderDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        private readonly BaseView _parentView;

        public PageFolderDescriptorTypeDescriptor(PageFolderDescriptor descriptor, BaseView parentView)
        {
            // The parent view must be set before the descriptors are built, because the visibility
            // getter and setter read it on every call.
            _parentView = parentView;
            AddPropertyNameMapping("Name", "Name");

            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(PageFolderDescriptor descriptor)
        {
            // The name has an empty description string.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof(PageFolderDescriptor), typeof(LocalizedString), AppearanceCategoryName, "Name", GetDisplayablePropertyName("Name"), string.Empty),
                CreateVisibilityConfigurationPropertyDescriptor()

            }.ToArray());
        }

        /// <summary>
        /// The visibility setting is not a real property of the folder; it is stored on the parent
        /// view and reached through the dynamic descriptor.
        /// </summary>
        private PropertyDescriptor CreateVisibilityConfigurationPropertyDescriptor()
        {
            List<Attribute> attributes = new List<Attribute>
            {
                new CategoryAttribute(AppearanceCategoryName),
                new DisplayNameAttribute("Visibility Configuration"),
                new DescriptionAttribute("Parameter value page visibility configuration."),
                new EditorAttribute(typeof(PageContainerVisibilityConfigurationEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))
            };

            return new DynamicPageFolderPropertyDescriptor<PageContainersVisibilityConfiguration>(
                "VisibilityConfiguration",
                GetVisibilityConfiguration,
                SetPageFoldersVisibilityConfiguration,
                attributes.ToArray());
        }

        private PageContainersVisibilityConfiguration GetVisibilityConfiguration(PageFolderDescriptor currentPageFolder)
        {
            return _parentView.GetPageContainersVisibilityConfiguration(currentPageFolder);
        }

        private void SetPageFoldersVisibilityConfiguration(PageFolderDescriptor currentPageFolder, PageContainersVisibilityConfiguration value)
        {
            _parentView.UpdatePageContainersVisibilityConfiguration(currentPageFolder, value);
        }

        /// <summary>
        /// Dynamic property descriptors get the current property during each get/set. This enables the use of viewModel references that can update during the lifetime of the descriptor.
        /// </summary>
        private class DynamicPageFolderPropertyDescriptor<TProperty> : PropertyDescriptor
        {
            private readonly Func<PageFolderDescriptor, TProperty> _getter;
            private readonly Action<PageFolderDescriptor, TProperty> _setter;
            private readonly string _propertyName;

            /// <summary>
            /// The attributes passed in are already an Attribute array, so an empty array is only
            /// used when null is passed.
            /// </summary>
            public DynamicPageFolderPropertyDescriptor(string propertyName, Func<PageFolderDescriptor, TProperty> getter, Action<PageFolderDescriptor, TProperty> setter, Attribute[] attributes) : base(propertyName, attributes as Attribute[] ?? new Attribute[0])
            {
                _setter = setter;
                _getter = getter;
                _propertyName = propertyName;
            }

            /// <summary>
            /// Two descriptors are equal when their property names match, whatever getter and
            /// setter they hold, so the grid treats them as the same property.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as DynamicPageFolderPropertyDescriptor<TProperty>;
                return (other != null) && (other._propertyName.Equals(_propertyName));
            }

            public override int GetHashCode()
            {
                return _propertyName.GetHashCode();
            }

            /// <summary>
            /// Reset is never offered in the grid, although ResetValue would write the default
            /// value of the type.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override Type ComponentType => typeof(PageFolderDescriptor);

            public override object GetValue(object component)
            {
                return _getter((PageFolderDescriptor) component);
            }

            public override Type PropertyType => typeof(TProperty);

            public override void ResetValue(object component)
            {
                SetValue(component, default(TProperty));
            }

            /// <summary>
            /// The value is cast to TProperty; a value of another type throws InvalidCastException.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                _setter((PageFolderDescriptor) component, (TProperty) value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return true;
            }

            public override bool IsReadOnly { get; } = false;
        }
    }
}
