/*
 * Property grid editor that opens DataTypeDescriptorDefinition modally for an IDataTypeDescriptor
 * value and returns the dialog's descriptor when the user presses OK.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms            ;
using System.Windows.Forms.Design     ;
using Obtanix.Sid.Descriptors        ;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
   public class DataTypeDescriptorSelector : System.Drawing.Design.UITypeEditor
   {
      private IWindowsFormsEditorService _wfes;

      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         return UITypeEditorEditStyle.Modal;
      }

      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         // The editor service is only checked for presence, and the dialog is shown with its own
         // ShowDialog. Without the service, or on Cancel, the original value is returned
         // unchanged.
         _wfes = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
         if (_wfes != null)
         {
            DataTypeDescriptorDefinition dataTypeDescriptorDefinition = new DataTypeDescriptorDefinition((IDataTypeDescriptor)value);
            if (dataTypeDescriptorDefinition.ShowDialog() == DialogResult.OK)
            {
               value = dataTypeDescriptorDefinition.SelectedDataTypeDescriptor;
            }
            dataTypeDescriptorDefinition.Dispose();
         }

         return value;
      }
   }
}
