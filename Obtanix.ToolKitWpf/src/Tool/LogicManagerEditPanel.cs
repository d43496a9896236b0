/*
 * Code-behind for two delay text boxes, on and off, that keeps their text acceptable to the
 * panel's LogicManagerEditPanelViewModel while it is typed. Preview handlers act before the box
 * changes. Space is swallowed, and gaining focus selects all the text. A carriage return pushes
 * the text to its binding source. Every typed character is checked by splicing it into the current
 * text and asking IsPartialDelayValueValid. CommitPendingEdits does the same push for both boxes
 * at once, so the bound values match the typed text without focus leaving the boxes.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Tool
{
   #region public class LogicManagerEditPanel ...

   /// <summary>
   /// A LogicManager control edit panel.
   /// </summary>
   public partial class LogicManagerEditPanel
   {
      /// <summary>
      /// Enables the panel's choices while the logic manager is not read only.
      /// </summary>
      public static readonly System.Windows.Data.IValueConverter NotConverter = new InverseBooleanConverter();

      /// <summary>
      /// Takes the delays still being typed into the edited logic, as leaving their boxes would.
      /// </summary>
      public void CommitPendingEdits()
      {
         // The null-conditional call skips a box whose Text has no binding, so nothing happens
         // before a binding exists.
         System.Windows.Data.BindingOperations.GetBindingExpression(_delayOnTextBox, TextBox.TextProperty)?.UpdateSource();
         System.Windows.Data.BindingOperations.GetBindingExpression(_delayOffTextBox, TextBox.TextProperty)?.UpdateSource();
      }

      #region event handlers

      private void _delayTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // Space is blocked at the key level, so it never enters a delay box.
         if(e.Key == Key.Space)
         {
            e.Handled = true;
         }
      }

      private void _delayOnTextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         _delayOnTextBox.SelectAll();
      }

      private void _delayOnTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
      {
         // On Enter the current text is written to the source and then all of it is selected.
         // Because of that selection, the check below splices the carriage return over the whole
         // text, so the candidate is the input alone.
         if(e.Text == "\r")
         {
            System.Windows.Data.BindingExpression binding = System.Windows.Data.BindingOperations.GetBindingExpression(_delayOnTextBox, TextBox.TextProperty);
            if(binding != null)
            {
               binding.UpdateSource();
            }
            _delayOnTextBox.SelectAll();
         }

         // reject input that would make the value invalid
         ToolKit.Tool.LogicManagerEditPanelViewModel viewModel = this.DataContext as ToolKit.Tool.LogicManagerEditPanelViewModel;
         if(viewModel != null)
         {
            // The candidate is the text as it would be after the input. For text 120 with the
            // middle digit selected (start 1, length 1) and 5 typed, Remove gives 10 and Insert
            // gives 150.
            string newString = _delayOnTextBox.Text.Remove(_delayOnTextBox.SelectionStart, _delayOnTextBox.SelectionLength);
            newString = newString.Insert(_delayOnTextBox.SelectionStart, e.Text);
            if(!viewModel.IsPartialDelayValueValid(newString))
            {
               // Marking the event handled keeps the rejected input out of the box; without a view
               // model, all input is let through.
               e.Handled = true;
            }
         }
      }

      private void _delayOffTextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         _delayOffTextBox.SelectAll();
      }

      private void _delayOffTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
      {
         if (e.Text == "\r")
         {
            System.Windows.Data.BindingExpression binding = System.Windows.Data.BindingOperations.GetBindingExpression(_delayOffTextBox, TextBox.TextProperty);
            if (binding != null)
            {
               binding.UpdateSource();
            }
            _delayOffTextBox.SelectAll();
         }

         // reject input that would make the value invalid
         ToolKit.Tool.LogicManagerEditPanelViewModel viewModel = this.DataContext as ToolKit.Tool.LogicManagerEditPanelViewModel;
         if (viewModel != null)
         {
            string newString = _delayOffTextBox.Text.Remove(_delayOffTextBox.SelectionStart, _delayOffTextBox.SelectionLength);
            newString = newString.Insert(_delayOffTextBox.SelectionStart, e.Text);
            if (!viewModel.IsPartialDelayValueValid(newString))
            {
               e.Handled = true;
            }
         }
      }

      #endregion event handlers

      #region public LogicManagerEditPanel()

      /// <summary>
      /// Initializes a new instance of the <see cref="LogicManagerEditPanel"/> class.
      /// </summary>
      public LogicManagerEditPanel()
      {
         InitializeComponent();
      }

      #endregion public LogicManagerEditPanel()
   }

   #endregion public class LogicManagerEditPanel ...
}
