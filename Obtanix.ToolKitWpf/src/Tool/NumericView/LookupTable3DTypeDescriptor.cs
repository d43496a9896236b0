/*
 * Builds the property descriptors for a three-dimensional lookup-table control. The control has
 * horizontal and vertical indices, an output, a highlight color and a flag to swap the two
 * indices. The constructor maps every property name before calling GetPropertyDescriptors, whose
 * entries each take their display name from GetDisplayablePropertyName. It then hands the finished
 * collection to InitializePropertyDescriptors in the base class. Thirteen Appearance and Data
 * entries are added in every mode, and Design mode, the constructor default, adds thirteen more
 * Behavior, help and Control entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool.NumericView
{
    /// <summary>
    /// Provides a way for properties to be browsable in the property window.
    /// </summary>
    internal class LookupTable3DTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Create a custom type descriptor based on the toolkit.
        /// </summary>
        public LookupTable3DTypeDescriptor(LookupTable3DDescriptor descriptor, Mode mode = Mode.Design)
        {
            //Add name mappings
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.HorizontalIndexLabel), nameof(LookupTable3DDescriptor.HorizontalIndexLabel));
            // Every mapping except SwapIndices passes the property name as both arguments.
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.VerticalIndexLabel), nameof(LookupTable3DDescriptor.VerticalIndexLabel));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.OutputLabel), nameof(LookupTable3DDescriptor.OutputLabel));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.HorizontalIndexUnits), nameof(LookupTable3DDescriptor.HorizontalIndexUnits));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.VerticalIndexUnits), nameof(LookupTable3DDescriptor.VerticalIndexUnits));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.OutputUnits), nameof(LookupTable3DDescriptor.OutputUnits));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.HorizontalIndexNumberFormat), nameof(LookupTable3DDescriptor.HorizontalIndexNumberFormat));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.VerticalIndexNumberFormat), nameof(LookupTable3DDescriptor.VerticalIndexNumberFormat));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.OutputNumberFormat), nameof(LookupTable3DDescriptor.OutputNumberFormat));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.HighlightColor), nameof(LookupTable3DDescriptor.HighlightColor));
            // SwapIndices is the one property mapped to spaced text, "Swap Indices".
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.SwapIndices), "Swap Indices");
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateHorizontalIndexContinuously), nameof(LookupTable3DDescriptor.UpdateHorizontalIndexContinuously));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateVerticalIndexContinuously), nameof(LookupTable3DDescriptor.UpdateVerticalIndexContinuously));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateOutputContinuously), nameof(LookupTable3DDescriptor.UpdateOutputContinuously));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateHorizontalIndexPriority), nameof(LookupTable3DDescriptor.UpdateHorizontalIndexPriority));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateVerticalIndexPriority), nameof(LookupTable3DDescriptor.UpdateVerticalIndexPriority));
            // Besides the per-index and output priorities, this class maps separate vertical and
            // horizontal input-parameter priorities, vertical first. All of them are mapped
            // regardless of mode, although their descriptors exist only in Design mode.
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateVerticalInputParameterPriority), nameof(LookupTable3DDescriptor.UpdateVerticalInputParameterPriority));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateHorizontalInputParameterPriority), nameof(LookupTable3DDescriptor.UpdateHorizontalInputParameterPriority));
            AddPropertyNameMapping(nameof(LookupTable3DDescriptor.UpdateOutputPriority), nameof(LookupTable3DDescriptor.UpdateOutputPriority));

            //Initialize properties
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
        }

        /// <summary>
        /// Gets the list of custom property descriptors.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(LookupTable3DDescriptor descriptor, Mode mode)
        {          
            // Entries are gathered in add order and turned into an array at the end, each built
            // from typeof(LookupTable3DDescriptor) and a property name.
            var pdc = new List<PropertyDescriptor>();

            //Appearance
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DDescriptor.HorizontalIndexLabel), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.HorizontalIndexLabel)), null, true));
            // The three labels pass a null description and a trailing true; the units entries
            // below pass neither.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DDescriptor.VerticalIndexLabel), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.VerticalIndexLabel)), null, true));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DDescriptor.OutputLabel), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.OutputLabel)), null, true));
            // Units are LocalizedString values created with no description argument.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DDescriptor.HorizontalIndexUnits), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.HorizontalIndexUnits))));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DDescriptor.VerticalIndexUnits), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.VerticalIndexUnits))));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable3DDescriptor.OutputUnits), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.OutputUnits))));
            // The horizontal, vertical and output number formats share the same literal
            // description text.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable3DDescriptor.HorizontalIndexNumberFormat), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.HorizontalIndexNumberFormat)), "Number format for the selected value"));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable3DDescriptor.VerticalIndexNumberFormat), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.VerticalIndexNumberFormat)), "Number format for the selected value"));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable3DDescriptor.OutputNumberFormat), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.OutputNumberFormat)), "Number format for the selected value"));
            // Highlight color uses the color-specific helper, so no property type is passed. It
            // comes after the number formats, as in the 2D descriptor.
            pdc.Add(CreateColoredPropertyDescriptor(typeof(LookupTable3DDescriptor), AppearanceCategoryName, nameof(LookupTable3DDescriptor.HighlightColor), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.HighlightColor)), "The color used to highlight the operating cells."));
            // SwapIndices is an Appearance boolean with no trailing argument; this class only
            // exposes the flag with its description.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(bool), AppearanceCategoryName, nameof(LookupTable3DDescriptor.SwapIndices), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.SwapIndices)), "If set to True, swaps the horizontal and vertical indices."));

            //Data
            pdc.Add(CreateDevicePropertyDescriptor(typeof(LookupTable3DDescriptor)));
            // Device and parameter-name entries come from dedicated helpers and are added in every
            // mode.
            pdc.Add(CreateParameterNamePropertyDescriptor(typeof(LookupTable3DDescriptor)));

            //Behavior
            if (mode == Mode.Design)
            {
                // Everything in this block is added only in Design mode. Otherwise the collection
                // stops at thirteen entries, against twenty-six in Design mode.
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateHorizontalIndexContinuously), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateHorizontalIndexContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateVerticalIndexContinuously), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateVerticalIndexContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateOutputContinuously), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateOutputContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                // Five priority entries follow, each with Priority.Default as the trailing
                // argument and the same description text. The two input-parameter priorities at
                // the end therefore carry the same help text as the index and output ones.
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateHorizontalIndexPriority), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateHorizontalIndexPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateVerticalIndexPriority), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateVerticalIndexPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateOutputPriority), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateOutputPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateVerticalInputParameterPriority), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateVerticalInputParameterPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable3DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable3DDescriptor.UpdateHorizontalInputParameterPriority), GetDisplayablePropertyName(nameof(LookupTable3DDescriptor.UpdateHorizontalInputParameterPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                // Help entries are added vertical, then horizontal, then output, each with its
                // display text passed directly instead of through the name mapping.
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable3DDescriptor), nameof(LookupTable3DDescriptor.VerticalIndexHelpInformation), "Vertical Index Array", "Help that is available from the context menu of the vertical index array."));
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable3DDescriptor), nameof(LookupTable3DDescriptor.HorizontalIndexHelpInformation), "Horizontal Index Array", "Help that is available from the context menu of the horizontal index array."));
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable3DDescriptor), nameof(LookupTable3DDescriptor.OutputHelpInformation), "Output Array", "Help that is available from the context menu of the output array."));

                //Control
                pdc.Add(CreateSizePropertyDescriptor(typeof(LookupTable3DDescriptor)));
                // Size and location, also Design-only, are the last entries.
                pdc.Add(CreateLocationPropertyDescriptor(typeof(LookupTable3DDescriptor)));
            }

            // The list is copied into a fixed PropertyDescriptorCollection for the constructor to
            // pass to InitializePropertyDescriptors.
            return new PropertyDescriptorCollection(pdc.ToArray());
        }
    }
}
