/*
 * Builds the set of property descriptors that a property grid shows for a round gauge panel
 * descriptor. The constructor first registers friendlier display names for several properties. It
 * then builds the list in GetPropertyDescriptors and hands it to InitializePropertyDescriptors
 * from the base class. Each local Create method wraps one base-class factory call, supplying the
 * owning type, category, property name, display name and description for a single gauge property.
 * Before the list is built, providers from TypeDescriptorFactoryProvider are attached to the
 * gauge's low and high value objects.
 */
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class RoundGaugeTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// The name mappings are added before InitializePropertyDescriptors runs because the Create
        /// methods it triggers pass these same property names to GetDisplayablePropertyName. For
        /// example, MinimumValue and MaximumValue are shown as Low and High.
        /// </summary>
        public RoundGaugeTypeDescriptor(RoundGaugePanelDescriptor descriptor,
            PagesViewModel pagesViewModel)
        {
            //Add all the custom property mappings to our custom names
            AddPropertyNameMapping("SweepColor", "Sweep Color");
            AddPropertyNameMapping("NeedleColor", "Needle Color");
            AddPropertyNameMapping("ForegroundColor", "Foreground Color");
            AddPropertyNameMapping("FaceFill", "Face Fill");
            AddPropertyNameMapping("ShowBorder", "Show Border");
            AddPropertyNameMapping("MinimumValue", "Low");
            AddPropertyNameMapping("MaximumValue", "High");

            //add the custom type descriptor based on the descriptor used to initialize this object
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, pagesViewModel));
        }

        /// <summary>
        /// The returned collection keeps the order of the Add calls, and the Enumeration entry is
        /// the only optional one.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(RoundGaugePanelDescriptor descriptor,
            PagesViewModel pagesViewModel)
        {
            // AddProvider attaches the provider to these specific value instances rather than to
            // their type, so only this gauge's low and high values get the custom description.
            // TypeDescriptor.AddProvider throws ArgumentNullException for a null instance, so
            // MinimumValue and MaximumValue must be set before this runs.
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(pagesViewModel,
                        null, 1), descriptor.MinimumValue);
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(pagesViewModel,
                        null, 1), descriptor.MaximumValue);

            var descriptors = new System.Collections.Generic.List<PropertyDescriptor>();

            descriptors.Add(CreateGaugeIdentifierPropertyDescriptor());
            descriptors.Add(CreateSweepColorPropertyDescriptor());
            descriptors.Add(CreateNeedleColorPropertyDescriptor());
            descriptors.Add(CreateForegroundColorPropertyDescriptor());
            descriptors.Add(CreateFaceFillPropertyDescriptor());
            descriptors.Add(CreateShowBorderPropertyDescriptor());
            // The shared base-class helpers take the owning type as an argument, while the local
            // Create methods hard-code RoundGaugePanelDescriptor.
            descriptors.Add(CreateNumberFormatPropertyDescriptor(typeof(RoundGaugePanelDescriptor)));
            descriptors.Add(CreateUnitsPropertyDescriptor(typeof(RoundGaugePanelDescriptor)));

            // Enumeration is listed only when a localization add-in is assigned and the gauge's
            // enumeration can be localized. Because && short-circuits, descriptor.Enumeration is
            // not read at all when no add-in is assigned.
            if (LocalizationProvider.AddInAssigned && descriptor.Enumeration.CanLocalize)
                descriptors.Add(CreateEnumerationPropertyDescriptor());

            descriptors.Add(CreateDevicePropertyDescriptor(typeof(RoundGaugePanelDescriptor)));            
            descriptors.Add(CreateParameterNamePropertyDescriptor(typeof(RoundGaugePanelDescriptor)));
            // Low and High come after the device and parameter entries and go in the Scale
            // category, with defaults 0 and 1000.
            descriptors.Add(CreateMinimumPropertyDescriptor());
            descriptors.Add(CreateMaximumPropertyDescriptor());
            descriptors.Add(CreateMultiplierPropertyDescriptor());
            descriptors.Add(CreateSidHelpInformationPropertyDescriptor(typeof(RoundGaugePanelDescriptor)));
            descriptors.Add(CreateUpdatePriorityPropertyDescriptor(typeof(RoundGaugePanelDescriptor)));
            descriptors.Add(CreateLocationPropertyDescriptor(typeof(RoundGaugePanelDescriptor)));
            descriptors.Add(CreateSizePropertyDescriptor(typeof(RoundGaugePanelDescriptor)));

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        /// <summary>
        /// The identifier is typed as LocalizedString and keeps its default display name. The
        /// literal "Identifier" must match the property name on RoundGaugePanelDescriptor, since
        /// nameof is not used here.
        /// </summary>
        private PropertyDescriptor CreateGaugeIdentifierPropertyDescriptor(bool includeInSmartTag = false)
        {
            var pd = CreatePropertyDescriptorDefaultDisplayName(
                typeof(RoundGaugePanelDescriptor),
                typeof(LocalizedString),
                AppearanceCategoryName,
                "Identifier",
                "The name displayed on the gauge.",
                true);

            return pd;
        }

        private PropertyDescriptor CreateSweepColorPropertyDescriptor()
        {
            // Color properties go through CreateColoredPropertyDescriptor with a display name
            // taken from the constructor's mapping, so SweepColor appears as Sweep Color.
            return CreateColoredPropertyDescriptor(
                typeof(RoundGaugePanelDescriptor),
                /*Category*/AppearanceCategoryName,
                /*Property Name*/nameof(RoundGaugePanelDescriptor.SweepColor),
                /*Display Name*/GetDisplayablePropertyName(nameof(RoundGaugePanelDescriptor.SweepColor)),
                /*Description*/"The color of the sweep.");
        }

        private PropertyDescriptor CreateNeedleColorPropertyDescriptor()
        {
            return CreateColoredPropertyDescriptor(
                typeof(RoundGaugePanelDescriptor),
                /*Category*/AppearanceCategoryName,
                /*Property Name*/nameof(RoundGaugePanelDescriptor.NeedleColor),
                /*Display Name*/GetDisplayablePropertyName(nameof(RoundGaugePanelDescriptor.NeedleColor)),
                /*Description*/"The color of the needle.");
        }

        private PropertyDescriptor CreateForegroundColorPropertyDescriptor()
        {
            return CreateColoredPropertyDescriptor(
                typeof(RoundGaugePanelDescriptor),
                /*Category*/AppearanceCategoryName,
                /*Property Name*/nameof(RoundGaugePanelDescriptor.ForegroundColor),
                /*Display Name*/GetDisplayablePropertyName(nameof(RoundGaugePanelDescriptor.ForegroundColor)),
                /*Description*/"The color of the tick marks, graduation text, and units.");
        }

        private PropertyDescriptor CreateFaceFillPropertyDescriptor()
        {
            // FaceFill uses the gradient factory instead of the color one, and is shown as Face
            // Fill.
            return CreateGradientPropertyDescriptor(
                typeof(RoundGaugePanelDescriptor),
                /*Category*/AppearanceCategoryName,
                /*Property Name*/nameof(RoundGaugePanelDescriptor.FaceFill),
                /*Display Name*/GetDisplayablePropertyName(nameof(RoundGaugePanelDescriptor.FaceFill)),
                /*Description*/"The fill style of the gauge face.");
        }

        private PropertyDescriptor CreateShowBorderPropertyDescriptor()
        {
            return CreatePropertyDescriptor(
                typeof(RoundGaugePanelDescriptor),
                typeof(bool),
                /*Category*/AppearanceCategoryName,
                /*Property Name*/nameof(RoundGaugePanelDescriptor.ShowBorder),
                /*Display Name*/GetDisplayablePropertyName(nameof(RoundGaugePanelDescriptor.ShowBorder)),
                /*Description*/"Determines if the border is drawn around the entire component.");
        }

        private PropertyDescriptor CreateMinimumPropertyDescriptor()
        {
            // The category here is the literal "Scale" rather than a shared constant, so Low and
            // High must spell it identically to be grouped together.
            return CreatePropertyDescriptor(
                typeof(RoundGaugePanelDescriptor),
                typeof(DoubleValueSourceDescriptor),
                /*Category*/"Scale",
                /*Property Name*/nameof(RoundGaugePanelDescriptor.MinimumValue),
                /*Display Name*/GetDisplayablePropertyName(nameof(RoundGaugePanelDescriptor.MinimumValue)),
                /*Description*/"Set the low value of the round gauge.",
                /*DefaultValue*/0);
        }

        private PropertyDescriptor CreateMaximumPropertyDescriptor()
        {
            return CreatePropertyDescriptor(
                typeof(RoundGaugePanelDescriptor),
                typeof(DoubleValueSourceDescriptor),
                /*Category*/"Scale",
                /*Property Name*/nameof(RoundGaugePanelDescriptor.MaximumValue),
                /*Display Name*/GetDisplayablePropertyName(nameof(RoundGaugePanelDescriptor.MaximumValue)),
                /*Description*/"Set the high value of the round gauge.",
                /*DefaultValue*/1000);
        }

        private PropertyDescriptor CreateMultiplierPropertyDescriptor()
        {
            // Multiplier keeps its default display name, is typed as float, defaults to 1, and
            // sits in the data category.
            return CreatePropertyDescriptorDefaultDisplayName(
                typeof(RoundGaugePanelDescriptor),
                typeof(float),
                /*Category*/DataCategoryName,
                /*Property Name*/nameof(RoundGaugePanelDescriptor.Multiplier),
                /*Description*/"The multiplier used in the gauge.",
                /*DefaultValue*/1);
        }

        private PropertyDescriptor CreateEnumerationPropertyDescriptor()
        {
            // The default is null, and this entry is created only when the localization condition
            // in GetPropertyDescriptors holds.
            return CreatePropertyDescriptorDefaultDisplayName(
                typeof(RoundGaugePanelDescriptor),
                typeof(LocalizedEnumeration),
                /*Category*/AppearanceCategoryName,
                /*Property Name*/nameof(RoundGaugePanelDescriptor.Enumeration),
                /*Description*/"Localization indices for the enumeration.",
                /*DefaultValue*/null);
        }
    }
}
