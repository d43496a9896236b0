using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for TrendExportOptionsView.xaml
	/// </summary>
	public partial class TrendExportOptionsView : CustomWindow
	{
		/// <summary>
		/// The layout is built only by InitializeComponent from the XAML.
		/// </summary>
		public TrendExportOptionsView()
		{
			InitializeComponent();
		}
	}
}
