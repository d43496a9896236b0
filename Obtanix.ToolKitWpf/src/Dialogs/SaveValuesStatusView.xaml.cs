using System.Windows;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for SaveValuesStatusView.xaml
	/// </summary>
	public partial class SaveValuesStatusView : CustomWindow
	{
		#region SaveValuesStatusView

		public SaveValuesStatusView()
		{
			InitializeComponent();
		}

		#endregion SaveValuesStatusView

		/// <summary>
		/// OK closes the dialog as accepted once saving is no longer under way.
		/// </summary>
		private void OkClick(object sender, RoutedEventArgs e)
		{
			if (DataContext is SaveValuesStatusViewModel viewModel && viewModel.CanCloseByOk())
			{
				DialogResult = true;
			}
		}
	}
}
