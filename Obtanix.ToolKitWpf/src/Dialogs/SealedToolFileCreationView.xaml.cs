using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for SealedToolFileCreationView.xaml
	/// </summary>
	public partial class ToolDeploymentView : CustomWindow
	{
		/// <summary>
		/// The layout is built only by InitializeComponent from the XAML.
		/// </summary>
		public ToolDeploymentView()
		{
			InitializeComponent();
		}
	}
}
