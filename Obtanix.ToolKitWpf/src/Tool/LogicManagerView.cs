#region using

using System.Collections.Generic;
using System.Windows.Input;
using Obtanix.ToolKit.ToolGraph;
#endregion using

namespace Obtanix.ToolKitWpf.Tool
{
   #region public partial class LogicManagerView : System.Windows.Controls.UserControl, IRunModeSelectable

   /// <summary>
   /// LogicManager controller tool user control. 
   /// </summary>
   public partial class LogicManagerView : System.Windows.Controls.UserControl, IRunModeSelectable
   {

      #region public LogicManagerView()

      /// <summary>
      /// Initializes a new instance of the <see cref="LogicManagerView"/> class.
      /// </summary>
      public LogicManagerView()
      {
         InitializeComponent();
      }

      #endregion public LogicManagerView()

      /// <summary>
      /// The edit button opens the logic manager's edit dialog, which writes the edited logic.
      /// </summary>
      private void _editButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         if (DataContext is LogicManagerViewModel viewModel && viewModel.CanEdit())
         {
            viewModel.Edit(null);
         }
      }

      #region IRunModeSelectable Members

      /// <summary>
      /// Clicking anywhere on the control selects the one node held in Tag, whatever mouse button
      /// was used. Tag must hold a Node, otherwise the cast throws.
      /// </summary>
      public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
      {
         return new Node[] { (Node)Tag };
      }

      /// <summary>
      /// Declared to satisfy IRunModeSelectable. This class never raises it.
      /// </summary>
      public event System.Action<IEnumerable<Node>> SelectedNodesChanged;

      #endregion IRunModeSelectable Members
   }

   #endregion public partial class LogicManagerView : System.Windows.Controls.UserControl, IRunModeSelectable
}
