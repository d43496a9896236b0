namespace Obtanix.ToolKitWpf.Dialogs
{
    public partial class ChangePasswordView
    {
        #region Constructors

        /// <summary>
        /// Loads the XAML layout; named elements exist only after this call.
        /// </summary>
        public ChangePasswordView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
