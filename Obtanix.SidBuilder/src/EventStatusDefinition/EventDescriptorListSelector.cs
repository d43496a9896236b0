using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Obtanix.SidBuilder.Specification.Descriptors;
using EventDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EventDescriptor;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
   /// <summary>
   /// Modal property-grid editor that opens the event list editor.
   /// </summary>
   internal class EventDescriptorListSelector : UITypeEditor
   {
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         // The site may be null. The editor then opens without host services, and Add notifies no
         // host.
         ISite site = (ISite)PropertyGridServices.GetService(provider, typeof(ISite));
         var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
         if (editorService != null)
         {
            // The value must be a List<EventDescriptor>. The using block disposes the form only
            // after CurrentList has been read.
            using (var form = new EventDescriptorListEditor((List<EventDescriptor>)value, site))
            {
               // CurrentList is filled when the form closes, whatever the dialog result.
               editorService.ShowDialog(form);
               value = form.CurrentList;
            }
         }
         // Without the editor service, no dialog opens and the value comes back unchanged.
         return value;
      }
   }
}
