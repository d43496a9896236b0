namespace Obtanix.ToolKitWpf.Dialogs {
   /// <summary>
   /// Interaction logic for ToolPropertiesView.xaml
   /// </summary>
   public partial class ToolPropertiesView : CustomWindow {
      /// <summary>
      /// The layout is built only by InitializeComponent from the XAML.
      /// </summary>
      public ToolPropertiesView() {
         InitializeComponent();
      }
   }
}
