/*
 * Builds the property-grid descriptors for a navigation button. Before any descriptors exist, the
 * constructor hands the descriptor the pages view model's service provider and registers name
 * mappings for the three navigation properties. It then assembles shared button descriptors
 * together with three navigation descriptors made here. Each navigation descriptor is placed in
 * the "Navigation" category with an empty description and takes its display name from the
 * inherited GetDisplayablePropertyName.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.Sid.Descriptors;
using System;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.Tool
{
    class NavigationButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public NavigationButtonTypeDescriptor(NavigationButtonDescriptor descriptor, PagesViewModel pagesViewModel)
        {
            // This mutates the descriptor that was passed in, which therefore must be non-null. If
            // pagesViewModel is null, PagesServiceProvider is set to null.
            descriptor.PagesServiceProvider = pagesViewModel?.ServiceProvider;
            // Each mapping pairs a property name with the same string, because
            // nameof(ViewToPageGuidMappings) yields exactly the literal used here.
            AddPropertyNameMapping(nameof(NavigationButtonDescriptor.ViewToPageGuidMappings), "ViewToPageGuidMappings");
            AddPropertyNameMapping(nameof(NavigationButtonDescriptor.NavigationAction), nameof(NavigationButtonDescriptor.NavigationAction));
            AddPropertyNameMapping(nameof(NavigationButtonDescriptor.PagesServiceProvider), nameof(NavigationButtonDescriptor.PagesServiceProvider));

            // This runs last, so the service provider and the name mappings are already in place
            // when the descriptors are handed to the base class.
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(NavigationButtonDescriptor descriptor)
        {
            // Compared with the momentary button, this list has no device or parameter-name entry.
            // It uses CreateHelpInformationPropertyDescriptor and places size before location.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreateButtonTextPropertyDescriptor(typeof(NavigationButtonDescriptor)),
                CreateButtonTextColorPropertyDescriptor(typeof(NavigationButtonDescriptor)),
                CreateButtonColorPropertyDescriptor(typeof(NavigationButtonDescriptor)),
                CreateButtonFontSizePropertyDescriptor(typeof(NavigationButtonDescriptor)),
                CreateAnimationPropertyDescriptor(typeof(NavigationButtonDescriptor)),
                CreateViewToPageGuidMappingsPropertyDescriptor(),
                CreateNavigationActionPropertyDescriptor(),
                CreatePagesServiceProviderPropertyDescriptor(),
                CreateHelpInformationPropertyDescriptor(typeof(NavigationButtonDescriptor)),
                CreateSizePropertyDescriptor(typeof(NavigationButtonDescriptor)),
                CreateLocationPropertyDescriptor(typeof(NavigationButtonDescriptor))
            }.ToArray());
        }

        private PropertyDescriptor CreateViewToPageGuidMappingsPropertyDescriptor()
        {
            // The property is typed as a dictionary from BaseView to page Guid, matching the
            // descriptor's mapping property.
            return CreatePropertyDescriptor(
                    typeof(NavigationButtonDescriptor),
                    typeof(Dictionary<BaseView, Guid>),
                    "Navigation",
                    nameof(NavigationButtonDescriptor.ViewToPageGuidMappings),
                    GetDisplayablePropertyName(nameof(NavigationButtonDescriptor.ViewToPageGuidMappings)),
                    "");
        }

        private PropertyDescriptor CreatePagesServiceProviderPropertyDescriptor()
        {
            // The service provider set in the constructor is exposed as an IServiceProvider-typed
            // property under the same category.
            return CreatePropertyDescriptor(
                    typeof(NavigationButtonDescriptor),
                    typeof(IServiceProvider),
                    "Navigation",
                    nameof(NavigationButtonDescriptor.PagesServiceProvider),
                    GetDisplayablePropertyName(nameof(NavigationButtonDescriptor.PagesServiceProvider)),
                    "");
        }

        /// <summary>
        /// This factory is protected while the other two are private, so a derived type can reuse
        /// it.
        /// </summary>
        protected PropertyDescriptor CreateNavigationActionPropertyDescriptor()
        {
            return CreatePropertyDescriptor(
                typeof(NavigationButtonDescriptor),
                typeof(PageNavigationAction),
                "Navigation",
                nameof(NavigationButtonDescriptor.NavigationAction),
                GetDisplayablePropertyName(nameof(NavigationButtonDescriptor.NavigationAction)),
                "");
        }
    }
}
