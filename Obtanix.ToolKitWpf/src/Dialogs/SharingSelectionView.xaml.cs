namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for SharingSelectionView.xaml
	/// </summary>
	public partial class SharingSelectionView : CustomWindow
	{
		/// <summary>
		/// The layout is built only by InitializeComponent from the XAML.
		/// </summary>
		public SharingSelectionView()
		{
			InitializeComponent();
		}
	}
}
