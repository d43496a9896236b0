using System.Windows;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangePasswordView.xaml
    /// </summary>
    public partial class ChangePasswordView
    {
        #region Constructors

        public ChangePasswordView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A password box offers no binding; its text is handed to the view model's NewPassword.
        /// </summary>
        private void NewPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChangePasswordViewModel viewModel)
            {
                viewModel.NewPassword = _newPasswordBox.Password;
            }
        }

        private void ConfirmationPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChangePasswordViewModel viewModel)
            {
                viewModel.PasswordConfirmation = _confirmationPasswordBox.Password;
            }
        }

        #endregion
    }
}
