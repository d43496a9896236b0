#region using


#endregion using

namespace Obtanix.ToolKitWpf.Tool
{
   #region public class LogicManagerEditView : CustomWindow

   public partial class LogicManagerEditView
   {

      #region public LogicManagerEditView()

      /// <summary>
      /// Initializes a new instance of the <see cref="LogicManagerEditView"/> class.
      /// </summary>
      public LogicManagerEditView()
      {
         // The OK and Cancel buttons sit below the edit panel. The dialog result read by the
         // caller of ShowDialog comes from this window.
         InitializeComponent();
      }

      #endregion public LogicManagerEditView()
   }

   #endregion public class LogicManagerEditView : CustomWindow
}
