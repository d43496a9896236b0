using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for SaveValuesDeviceSelectionView.xaml
	/// </summary>
	public partial class SaveValuesDeviceSelectionView : CustomWindow
	{

		#region SaveValuesDeviceSelectionView
		/// <summary>
		/// The device list and the Save Values button are defined in the XAML that
		/// InitializeComponent loads.
		/// </summary>
		public SaveValuesDeviceSelectionView()
		{
			InitializeComponent();
		}

		#endregion SaveValuesDeviceSelectionView





		/// <summary>
		/// SaveValuesClicked is the function used as the event when the "Save Values" button is clicked.
		/// The SaveValuesDeviceSelectionView will then set itself to close.
		///
		/// When another program is monitoring the result, it will be as a result of clicking "Save Values" in this case.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SaveValuesClicked(object sender, RoutedEventArgs e) {
			// Setting DialogResult on a window shown with ShowDialog closes it and makes
			// ShowDialog return true, so callers treat only this button as a confirmed save.
			DialogResult = true;
		}
	}
}
