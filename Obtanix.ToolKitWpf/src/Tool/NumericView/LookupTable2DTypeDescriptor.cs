/*
 * Builds the fixed set of property descriptors that a two-dimensional lookup-table control exposes
 * for editing. The control has one index and one output, and each has a label, units and a number
 * format. The constructor first registers a display-name mapping for each property that later gets
 * its name from GetDisplayablePropertyName. It then builds the descriptor list and hands it to
 * InitializePropertyDescriptors in the base class. Appearance and Data entries are added in every
 * mode, while Behavior, help and Control entries are added only in Design mode, which is also the
 * constructor's default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool.NumericView
{
    /// <summary>
    /// Provides a way for properties to be browsable in the property window.
    /// </summary>
    internal class LookupTable2DTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Create a custom type descriptor based on the toolkit.
        /// </summary>
        public LookupTable2DTypeDescriptor(LookupTable2DDescriptor descriptor, Mode mode = Mode.Design)
        {
            //Add name mappings
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.IndexLabel), nameof(LookupTable2DDescriptor.IndexLabel));
            // Every mapping here passes the property name as both arguments. They are registered
            // before GetPropertyDescriptors runs, because that method looks up each of these same
            // names through GetDisplayablePropertyName.
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.OutputLabel), nameof(LookupTable2DDescriptor.OutputLabel));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.IndexUnits), nameof(LookupTable2DDescriptor.IndexUnits));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.OutputUnits), nameof(LookupTable2DDescriptor.OutputUnits));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.IndexNumberFormat), nameof(LookupTable2DDescriptor.IndexNumberFormat));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.OutputNumberFormat), nameof(LookupTable2DDescriptor.OutputNumberFormat));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.HighlightColor), nameof(LookupTable2DDescriptor.HighlightColor));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.UpdateIndexContinuously), nameof(LookupTable2DDescriptor.UpdateIndexContinuously));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.UpdateOutputContinuously), nameof(LookupTable2DDescriptor.UpdateOutputContinuously));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.UpdateInputParameterPriority), nameof(LookupTable2DDescriptor.UpdateInputParameterPriority));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.UpdateIndexPriority), nameof(LookupTable2DDescriptor.UpdateIndexPriority));
            AddPropertyNameMapping(nameof(LookupTable2DDescriptor.UpdateOutputPriority), nameof(LookupTable2DDescriptor.UpdateOutputPriority));

            //Initialize properties
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
        }

        /// <summary>
        /// Gets the list of custom property descriptors.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(LookupTable2DDescriptor descriptor, Mode mode)
        {
            // Entries are collected in a list in add order and copied to an array at the end.
            // Every entry is built from typeof(LookupTable2DDescriptor) and a property name.
            var pdc = new List<PropertyDescriptor>();

            //Appearance
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable2DDescriptor.IndexLabel), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.IndexLabel)), null, true));
            // Both labels are LocalizedString properties passed with a null description and a
            // trailing true, an argument the units entries below leave out.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable2DDescriptor.OutputLabel), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.OutputLabel)), null, true));
            // Units are also LocalizedString values, but they are created with no description
            // argument at all.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable2DDescriptor.IndexUnits), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.IndexUnits))));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(LocalizedString), AppearanceCategoryName, nameof(LookupTable2DDescriptor.OutputUnits), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.OutputUnits))));
            // The index and output number formats share the same literal description text.
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable2DDescriptor.IndexNumberFormat), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.IndexNumberFormat)), "Number format for the selected value"));
            pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(NumberFormat), AppearanceCategoryName, nameof(LookupTable2DDescriptor.OutputNumberFormat), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.OutputNumberFormat)), "Number format for the selected value"));
            // Highlight color goes through the color-specific helper rather than
            // CreatePropertyDescriptor, so no property type is passed for it.
            pdc.Add(CreateColoredPropertyDescriptor(typeof(LookupTable2DDescriptor), AppearanceCategoryName, nameof(LookupTable2DDescriptor.HighlightColor), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.HighlightColor)), "The color used to highlight the operating cells."));

            //Data
            pdc.Add(CreateDevicePropertyDescriptor(typeof(LookupTable2DDescriptor)));
            // Device and parameter-name entries come from dedicated base helpers that take only
            // the owning type, and they are added in every mode.
            pdc.Add(CreateParameterNamePropertyDescriptor(typeof(LookupTable2DDescriptor)));

            //Behavior
            if (mode == Mode.Design)
            {
                // Everything from here to the end of the block is added only when mode is Design.
                // In any other mode the collection holds just the nine Appearance and Data
                // entries, against eighteen in Design mode.
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable2DDescriptor.UpdateIndexContinuously), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.UpdateIndexContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(bool), BehaviorCategoryName, nameof(LookupTable2DDescriptor.UpdateOutputContinuously), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.UpdateOutputContinuously)), "If set to True, causes the parameter value to be updated at a predefined rate.", true));
                // The three priority entries pass Priority.Default as the trailing argument where
                // the boolean entries above pass true. UpdateInputParameterPriority has a priority
                // entry here but no matching continuous-update flag in this class.
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable2DDescriptor.UpdateInputParameterPriority), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.UpdateInputParameterPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable2DDescriptor.UpdateIndexPriority), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.UpdateIndexPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                pdc.Add(CreatePropertyDescriptor(typeof(LookupTable2DDescriptor), typeof(Priority), BehaviorCategoryName, nameof(LookupTable2DDescriptor.UpdateOutputPriority), GetDisplayablePropertyName(nameof(LookupTable2DDescriptor.UpdateOutputPriority)), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.", Priority.Default));
                // Help entries are not in the name mapping above; each supplies its display text,
                // such as "Index Array", directly to CreateSidHelpInformationPropertyDescriptor.
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable2DDescriptor), nameof(LookupTable2DDescriptor.IndexHelpInformation), "Index Array", "Help that is available from the context menu of the index array."));
                pdc.Add(CreateSidHelpInformationPropertyDescriptor(typeof(LookupTable2DDescriptor), nameof(LookupTable2DDescriptor.OutputHelpInformation), "Output Array", "Help that is available from the context menu of the output array."));

                //Control
                pdc.Add(CreateSizePropertyDescriptor(typeof(LookupTable2DDescriptor)));
                // Size and location close the list and, like the Behavior entries, appear only in
                // Design mode.
                pdc.Add(CreateLocationPropertyDescriptor(typeof(LookupTable2DDescriptor)));
            }

            // The list is copied into a fixed PropertyDescriptorCollection, which the constructor
            // passes straight to InitializePropertyDescriptors.
            return new PropertyDescriptorCollection(pdc.ToArray());
        }
    }
}
