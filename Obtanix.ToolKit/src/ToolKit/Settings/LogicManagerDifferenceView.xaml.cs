namespace Obtanix.ToolKit.Settings
{
	using Obtanix.ToolKit.WpfUtility;

	/// <summary>
	/// Interaction logic for LogicManagerDifferenceView.xaml
	/// </summary>
	public partial class LogicManagerDifferenceView : CustomWindow{
		/// <summary>
		/// The XAML declares no content, so this window opens empty.
		/// </summary>
		public LogicManagerDifferenceView() {
			InitializeComponent();
		}
	}
}
