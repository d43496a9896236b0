using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.Models;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for SaveValuesStatusView.xaml
	/// </summary>
	public partial class SaveValuesStatusView : CustomWindow
	{

		#region SaveValuesStatusView
		/// <summary>
		/// The status layout comes from the XAML that InitializeComponent loads; this class adds no
		/// behaviour of its own.
		/// </summary>
		public SaveValuesStatusView()
		{
			InitializeComponent();
		}
		#endregion SaveValuesStatusView

		
	}
}
