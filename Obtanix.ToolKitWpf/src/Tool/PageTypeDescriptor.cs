using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class PageTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        private readonly PagesViewModel _pagesViewModel;

        public PageTypeDescriptor(Page descriptor, PagesViewModel pagesViewModel)
        {
            // The pages view model is kept, so each get and set reads its current view at that
            // moment rather than a view captured when this was built.
            _pagesViewModel = pagesViewModel;
            AddPropertyNameMapping("Name", "Name");

            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(Page descriptor)
        {
            var descriptors = new List<PropertyDescriptor>();
            descriptors.Add(CreatePropertyDescriptor(typeof(Page), typeof(LocalizedString), AppearanceCategoryName, "Name", GetDisplayablePropertyName("Name"), string.Empty));

            // The tool home page never gets a visibility setting, so only its name can be edited.
            if (!(descriptor is ToolHomePage))
            {
                descriptors.Add(CreateVisibilityConfigurationPropertyDescriptor());
            }

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        private PropertyDescriptor CreateVisibilityConfigurationPropertyDescriptor()
        {
            List<Attribute> attributes = new List<Attribute>
            {
                new CategoryAttribute(AppearanceCategoryName),
                new DisplayNameAttribute("Visibility Configuration"),
                new DescriptionAttribute("Parameter value page visibility configuration."),
                new EditorAttribute(typeof(PageContainerVisibilityConfigurationEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))
            };

            return new DynamicPagePropertyDescriptor<PageContainersVisibilityConfiguration>(
                "VisibilityConfiguration",
                GetVisibilityConfiguration,
                SetPagesVisibilityConfiguration,
                attributes.ToArray());
        }

        private PageContainersVisibilityConfiguration GetVisibilityConfiguration(Page currentPage)
        {
            // When the view model or its current view is null, the getter returns null and the
            // grid shows no value.
            return _pagesViewModel?.CurrentView?.GetPageContainersVisibilityConfiguration(currentPage);
        }

        private void SetPagesVisibilityConfiguration(Page currentPage, PageContainersVisibilityConfiguration value)
        {
            // The setter does no null checks, so it needs a current view to exist when the value
            // is changed.
            _pagesViewModel.CurrentView.UpdatePageContainersVisibilityConfiguration(currentPage, value);
        }

        /// <summary>
        /// Dynamic property descriptors get the current property during each get/set. This enables the use of viewModel references that can update during the lifetime of the descriptor.
        /// </summary>
        private class DynamicPagePropertyDescriptor<TProperty> : PropertyDescriptor
        {
            private readonly Func<Page, TProperty> _getter;
            private readonly Action<Page, TProperty> _setter;
            private readonly string _propertyName;

            public DynamicPagePropertyDescriptor(string propertyName, Func<Page, TProperty> getter, Action<Page, TProperty> setter, Attribute[] attributes) : base(propertyName, attributes as Attribute[] ?? new Attribute[0])
            {
                _setter = setter;
                _getter = getter;
                _propertyName = propertyName;
            }

            /// <summary>
            /// Equality and hash use only the property name, so descriptors for the same name match
            /// even with different getters.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as DynamicPagePropertyDescriptor<TProperty>;
                return (other != null) && (other._propertyName.Equals(_propertyName));
            }

            public override int GetHashCode()
            {
                return _propertyName.GetHashCode();
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override Type ComponentType => typeof(Page);

            public override object GetValue(object component)
            {
                return _getter((Page) component);
            }

            public override Type PropertyType => typeof(TProperty);

            /// <summary>
            /// ResetValue writes default(TProperty), which is null for the visibility
            /// configuration.
            /// </summary>
            public override void ResetValue(object component)
            {
                SetValue(component, default(TProperty));
            }

            /// <summary>
            /// The component has to be a Page, or the cast throws.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                _setter((Page) component, (TProperty) value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return true;
            }

            public override bool IsReadOnly { get; } = false;
        }
    }
}
