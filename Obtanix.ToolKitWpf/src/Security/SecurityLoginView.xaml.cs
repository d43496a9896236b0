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
      /// <summary>
      /// Logs in with the credentials entered; the dialog closes once the login is accepted.
      /// </summary>
      private void LogInButton_Click(object sender, RoutedEventArgs e)
      {
         if (DataContext is SecurityLoginViewModel securityLoginViewModel)
            securityLoginViewModel.LogIn();
         else if (DataContext is PreconnectionSecurityViewModel preconnectionSecurityViewModel)
            preconnectionSecurityViewModel.LogIn();
      }

      void SecurityLoginView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (this.DataContext is PreconnectionSecurityViewModel)
         {
            this.Height = 500;
         }
      }
   }
}
