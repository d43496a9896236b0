using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.Sid;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
   /// <summary>
   /// Modal property-grid editor that picks a parameter name from the object file's parameters
   /// that TFilter allows. Cancelling keeps the current name.
   /// </summary>
   internal class ParameterNameEditor<TFilter> : UITypeEditor where TFilter : IParameterDescriptorFilter, new()
   {
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         var sidDocument = (ISidDocument)PropertyGridServices.GetService(provider, typeof(ISidDocument));
         var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
         // Both services are required. Without either one, no dialog opens and the current name is
         // kept.
         if (editorService != null && sidDocument != null)
         {
            // A new filter is created for each edit, which the new() constraint allows.
            using (var form = new ParameterSelectionForm(new TFilter(), sidDocument))
            {
               // OK alone is not enough. The form can report a null name, and the current name
               // then stays.
               if (editorService.ShowDialog(form) == DialogResult.OK && form.ParameterName != null)
                  value = form.ParameterName;
            }
         }
         return value;
      }
   }
}
