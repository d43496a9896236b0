/*
 * Picks the data template for a unary operator value: NoOperatorTemplate for
 * LogicManagerValue.UnaryOperator.None, otherwise null, so this selector chooses no template.
 */
#region using

using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;

#endregion using

namespace Obtanix.ToolKitWpf.Tool
{
   #region public class UnaryTemplateSelector : DataTemplateSelector

   public class UnaryTemplateSelector : DataTemplateSelector
   {
      public DataTemplate NoOperatorTemplate
      {
         get;
         set;
      }

      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
         var element = container as FrameworkElement;
         // A null item, an item of another type or a container that is not a FrameworkElement all
         // fall through to null.
         if((element != null) && (item != null) && (item is LogicManagerValue.UnaryOperator))
         {
            if(((LogicManagerValue.UnaryOperator)item) == LogicManagerValue.UnaryOperator.None)
            {
               return NoOperatorTemplate;
            }
         }
         return null;
      }
   }

   #endregion public class UnaryTemplateSelector : DataTemplateSelector
}
