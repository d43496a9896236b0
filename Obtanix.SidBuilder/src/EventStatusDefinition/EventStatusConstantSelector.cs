using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Obtanix.SidBuilder.Specification.Descriptors;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
   /// <summary>
   /// Modal property-grid editor for an event's constants. The dialog edits the dictionary in
   /// place, so the same dictionary is returned.
   /// </summary>
   internal class EventStatusConstantSelector : UITypeEditor
   {
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         ISite site = (ISite)PropertyGridServices.GetService(provider, typeof(ISite));
         var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
         // A null value or a missing editor service skips the dialog and returns the value as
         // given.
         if (editorService != null && value != null)
         {
            using (var form = new EventStatusConstantDefinition((Dictionary<EventConstantAttributeDescriptor, string>)value, site))
            {
               // The dialog result is ignored. The same object is returned either way.
               editorService.ShowDialog(form);
            }
         }
         return value;
      }
   }
}
