/*
 * Code-behind for a WPF user control whose constructor loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	/// <summary>
	/// Interaction logic for ToolTreeNodeCommandsView.xaml
	/// </summary>
	public partial class ToolTreeNodeCommandsView : UserControl
	{
		public ToolTreeNodeCommandsView()
		{
			InitializeComponent();
		}
	}
}
