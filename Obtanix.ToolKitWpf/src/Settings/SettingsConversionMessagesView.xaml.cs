/*
 * Code-behind for the settings conversion messages view; its constructor only calls
 * InitializeComponent to load the markup-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obtanix.SettingsConversion;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
	/// <summary>
	/// Interaction logic for SettingsConversionMessagesView.xaml
	/// </summary>
	public partial class SettingsConversionMessagesView : UserControl
	{
		public SettingsConversionMessagesView()
		{
			this.InitializeComponent();
		}
	}
}
