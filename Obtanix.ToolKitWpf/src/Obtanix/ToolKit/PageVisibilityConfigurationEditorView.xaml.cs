/*
 * Code-behind for a window derived from CustomWindow; the constructor only loads the XAML-defined
 * content, and the class holds no state.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf;

namespace Obtanix.ToolKit
{
   /// <summary>
   /// Interaction logic for PageVisibilityConfigurationEditorView.xaml
   /// </summary>
   public partial class PageVisibilityConfigurationEditorView : CustomWindow
   {
      #region Constructors

      public PageVisibilityConfigurationEditorView()
      {
         InitializeComponent();
      }
      #endregion
   }
}
