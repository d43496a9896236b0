using System.Windows;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKitWpf.Security
{
   /// <summary>
   /// Interaction logic for SecurityLoginView.xaml
   /// </summary>
   public partial class SecurityLoginView : CustomWindow
   {
      public SecurityLoginView()
      {
         InitializeComponent();

         this.DataContextChanged += new DependencyPropertyChangedEventHandler(SecurityLoginView_DataContextChanged);
      }

      /// <summary>
      /// Makes the window 500 units tall when it shows a PreconnectionSecurityViewModel. Other view
      /// models keep their height.
      /// </summary>
      void SecurityLoginView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (this.DataContext is PreconnectionSecurityViewModel)
         {
            this.Height = 500;
         }
      }
   }
}
