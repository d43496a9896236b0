using System;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Utility;
using StatusBar = Obtanix.ToolKitWpf.Controls.StatusBar;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Interaction logic for ButtonView.xaml
	/// </summary>
	public partial class ButtonView : IDisposable
	{
		#region data fields

		#endregion data fields

		#region ctor

		public ButtonView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only the first AnimationViewer found among the visual children is disposed.
		/// </summary>
		public void Dispose()
		{
			var animViewer = WpfExtensions.FindVisualChild<AnimationViewer>(this);
			animViewer?.Dispose();
		}

		#endregion ctor

		#region overrides

		#endregion overrides
	}
}
