using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class OfflineEditorButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public OfflineEditorButtonTypeDescriptor(OfflineEditorButtonDescriptor descriptor)
        {
            // Each mapping gives the display name returned by GetDisplayablePropertyName for that
            // property key.
            AddPropertyNameMapping("EditorTitle", nameof(descriptor.EditorTitle));
            AddPropertyNameMapping("ExecuteLockIOAndReset", "Execute Lock I/O and Reset");
            AddPropertyNameMapping("ExecuteSaveValues", "Execute Save Values");

            // The mappings must be added before the descriptors are built, because the builders
            // look up display names through them.
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(OfflineEditorButtonDescriptor descriptor)
        {
            // The order of this list sets the order the properties appear in the grid.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreateButtonTextPropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateEditorTitlePropertyDescriptor(),
                CreateButtonTextColorPropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateButtonColorPropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateButtonFontSizePropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateAnimationPropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateDevicePropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateExecuteLockIOAndResetPropertyDescriptor(),
                CreateExecuteSaveValuesPropertyDescriptor(),
                CreateHelpInformationPropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateSizePropertyDescriptor(typeof(OfflineEditorButtonDescriptor)),
                CreateLocationPropertyDescriptor(typeof(OfflineEditorButtonDescriptor))
            }.ToArray());
        }

        /// <summary>
        /// The title is a LocalizedString, so it is edited per language rather than as plain text.
        /// </summary>
        private PropertyDescriptor CreateEditorTitlePropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName(
                typeof(OfflineEditorButtonDescriptor),
                typeof(LocalizedString),
                AppearanceCategoryName,
                nameof(OfflineEditorButtonDescriptor.EditorTitle),
                "Title for the editor.",
                true);
        }

        /// <summary>
        /// Both execute flags are in the Data category and only affect what happens when the
        /// settings are loaded.
        /// </summary>
        private PropertyDescriptor CreateExecuteLockIOAndResetPropertyDescriptor()
        {
            return CreatePropertyDescriptor(
                typeof(OfflineEditorButtonDescriptor),
                typeof(bool),
                DataCategoryName,
                nameof(OfflineEditorButtonDescriptor.ExecuteLockIOAndReset),
                GetDisplayablePropertyName(nameof(OfflineEditorButtonDescriptor.ExecuteLockIOAndReset)),
                "Determines if the Lock I/O and Reset commands will be called when loading the settings.",
                true);
        }

        private PropertyDescriptor CreateExecuteSaveValuesPropertyDescriptor()
        {
            return CreatePropertyDescriptor(
                typeof(OfflineEditorButtonDescriptor),
                typeof(bool),
                DataCategoryName,
                nameof(OfflineEditorButtonDescriptor.ExecuteSaveValues),
                GetDisplayablePropertyName(nameof(OfflineEditorButtonDescriptor.ExecuteSaveValues)),
                "Determines if the Save Values command will be called when loading the settings.",
                true);
        }
    }
}
