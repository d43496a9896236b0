/*
 * Window for the tool incompatibility report; the constructor only loads its XAML-defined content.
 */
using System.Windows;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for ToolIncompatibilityReportView.xaml
	/// </summary>
	public partial class ToolIncompatibilityReportView : CustomWindow
	{
		public ToolIncompatibilityReportView()
		{
			InitializeComponent();
		}
	}
}
