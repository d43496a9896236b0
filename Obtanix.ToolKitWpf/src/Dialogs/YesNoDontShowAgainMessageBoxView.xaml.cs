namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for YesNoDontShowAgainMessageBoxView.xaml
	/// </summary>
	public partial class YesNoDontShowAgainMessageBoxView : CustomWindow
	{
		/// <summary>
		/// The layout is built only by InitializeComponent from the XAML.
		/// </summary>
		public YesNoDontShowAgainMessageBoxView()
		{
			InitializeComponent();
		}
	}
}
