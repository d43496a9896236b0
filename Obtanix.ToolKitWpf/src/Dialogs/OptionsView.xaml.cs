namespace Obtanix.ToolKitWpf.Dialogs
{
   using System.Windows;

   /// <summary>
   /// Interaction logic for OptionsView.xaml
   /// </summary>
   public partial class OptionsView : CustomWindow
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="OptionsView" /> class.
      /// </summary>
      public OptionsView()
      {
         // Builds the XAML layout; named controls like _tabControl stay null until then.
         this.InitializeComponent();
      }
   }
}
