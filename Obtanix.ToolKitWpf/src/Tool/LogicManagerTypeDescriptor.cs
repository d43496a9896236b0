/*
 * Builds the set of properties a property grid shows for a logic manager control descriptor. The
 * constructor first registers display names with AddPropertyNameMapping, then passes the result of
 * GetPropertyDescriptors to InitializePropertyDescriptors. GetPropertyDescriptors always yields
 * Title, the device and the parameter name. Design mode adds appearance, update, help, size and
 * location entries, and the seven localization entries appear only when a localization add-in is
 * assigned. The mode and the add-in therefore decide between three, nine or sixteen entries.
 */
#region using

using System.Collections.Generic;
using System.ComponentModel;

#endregion using

namespace Obtanix.ToolKitWpf.Tool
{
   #region internal class LogicManagerTypeDescriptor : ControlDescriptorTypeDescriptor

   internal class LogicManagerTypeDescriptor : ControlDescriptorTypeDescriptor
   {

      #region public LogicManagerTypeDescriptor ...

      /// <summary>
      /// Initializes a new instance of the <see cref="LogicManagerTypeDescriptor"/> class.
      /// </summary>
      public LogicManagerTypeDescriptor(ToolKit.Tool.LogicManagerControlDescriptor descriptor, Mode mode = Mode.Design)
      {
         // The mappings are registered before GetPropertyDescriptors runs at the end of the
         // constructor, so they are already in place when GetDisplayablePropertyName is called
         // there.
         AddPropertyNameMapping("Title", "Title");
         AddPropertyNameMapping("ShowRightSeparator", "Show Right Separator");
         // Several keys map to themselves unchanged; only ShowRightSeparator and the three input
         // enumerations gain spaces in their displayed names.
         AddPropertyNameMapping("DelayOffText", "DelayOffText");
         AddPropertyNameMapping("DelayOnText", "DelayOnText");
         AddPropertyNameMapping("DelayOffUnits", "DelayOffUnits");
         AddPropertyNameMapping("DelayOnUnits", "DelayOnUnits");
         AddPropertyNameMapping("Input1Enumeration", "Input1 Enumeration");
         AddPropertyNameMapping("Input2Enumeration", "Input2 Enumeration");
         AddPropertyNameMapping("Input3Enumeration", "Input3 Enumeration");

         // The mode defaults to Design, so a caller passing only the descriptor gets the full
         // list.
         InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
      }

      #endregion public LogicManagerTypeDescriptor ...

      #region private PropertyDescriptorCollection GetPropertyDescriptors(ControlDescriptor descriptor, Mode mode)

      /// <summary>
      /// Gets the list of property descriptors for this control descriptor.
      /// </summary>
      /// <param name="descriptor">The <see cref="ToolKit.Tool.LogicManagerControlDescriptor" /> used to generate the list of descriptors.</param>
      /// <param name="mode">A mode that determines if most, or almost all descriptors should be visible.</param>
      /// <returns>The list of property descriptors.</returns>
      private PropertyDescriptorCollection GetPropertyDescriptors(ToolKit.Tool.LogicManagerControlDescriptor descriptor, Mode mode)
      {
         // The list keeps insertion order, which becomes the order of the returned collection.
         List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();

         descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "Title", GetDisplayablePropertyName("Title"), "The text that describes the component.", true));
         descriptors.Add(CreateDevicePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor)));
         descriptors.Add(CreateParameterNamePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor)));

         // Any mode other than Design returns just the three entries above, leaving out the
         // appearance, update, help, size and location settings.
         if (mode == Mode.Design)
         {
            // The four delay text and unit strings and the three input enumerations are offered
            // only when LocalizationProvider reports an add-in; without it, Design mode yields
            // nine entries.
            if (Obtanix.Localize.LocalizationProvider.AddInAssigned)
            {
               descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "DelayOffText", GetDisplayablePropertyName("DelayOffText"), "DelayOffText for the parameter.", true));
               descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "DelayOnText", GetDisplayablePropertyName("DelayOnText"), "DelayOnText for the parameter.", true));
               descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "DelayOffUnits", GetDisplayablePropertyName("DelayOffUnits"), "DelayOffUnits for the parameter.", true));
               descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "DelayOnUnits", GetDisplayablePropertyName("DelayOnUnits"), "DelayOnUnits for the parameter.", true));
               descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedEnumeration), AppearanceCategoryName, "Input1Enumeration", GetDisplayablePropertyName("Input1Enumeration"), "Localization for the input 1 enumeration.", true));
               descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedEnumeration), AppearanceCategoryName, "Input2Enumeration", GetDisplayablePropertyName("Input2Enumeration"), "Localization for the input 2 enumeration.", true));
               descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(Obtanix.Localize.LocalizedEnumeration), AppearanceCategoryName, "Input3Enumeration", GetDisplayablePropertyName("Input3Enumeration"), "Localization for the input 3 enumeration.", true));
            }

            // The separator flag is a plain bool and shows in Design mode whether or not
            // localization is available.
            descriptors.Add(CreatePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor), typeof(bool), AppearanceCategoryName, "ShowRightSeparator", GetDisplayablePropertyName("ShowRightSeparator"), "Show a separator line on right side of the component.", true));

            // These five helper-built entries follow in fixed order, ending with size and
            // location. With an add-in, Design mode makes sixteen entries (3 + 7 + 1 + 5).
            descriptors.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor)));
            descriptors.Add(CreateUpdatePriorityPropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor)));
            descriptors.Add(CreateSidHelpInformationPropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor)));
            descriptors.Add(CreateSizePropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor)));
            descriptors.Add(CreateLocationPropertyDescriptor(typeof(ToolKit.Tool.LogicManagerControlDescriptor)));
         }

         // A new collection is built on every call from a fresh array, so no list is shared
         // between descriptor instances.
         return new PropertyDescriptorCollection(descriptors.ToArray());
      }

      #endregion private PropertyDescriptorCollection GetPropertyDescriptors(ControlDescriptor descriptor, Mode mode)
   }

   #endregion internal class LogicManagerTypeDescriptor : ControlDescriptorTypeDescriptor
}
