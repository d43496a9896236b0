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

      /// <summary>
      /// OK closes the dialog as accepted once the edited logic is valid and differs from the
      /// device's; the caller then writes it. Cancel (IsCancel) closes it as declined.
      /// </summary>
      private void _okButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         var viewModel = DataContext as ToolKit.Tool.LogicManagerEditPanelViewModel;
         if (viewModel != null && viewModel.CanWriteValue())
         {
            DialogResult = true;
         }
      }
   }

   #endregion public class LogicManagerEditView : CustomWindow
}
