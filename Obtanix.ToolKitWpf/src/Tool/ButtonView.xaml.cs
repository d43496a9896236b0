using System;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.OfflineEditorForm;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Utility;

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

		/// <summary>
		/// A click runs the button's action: the function, the page navigation, the process or the
		/// offline editor of its view model, when the view model allows it now.
		/// </summary>
		protected override void OnClick()
		{
			base.OnClick();
			switch (DataContext)
			{
				case FunctionButtonViewModel functionButton:
					// The function is known only while its device is connected.
					if (functionButton.Status == Obtanix.DataAccess.ParameterStatus.Connected)
					{
						functionButton.Execute();
					}
					break;
				case NavigationButtonViewModel navigationButton:
					if (navigationButton.CanExecute())
					{
						navigationButton.Execute(null);
					}
					break;
				case RunButtonViewModel runButton:
					if (runButton.CanExecute())
					{
						runButton.Execute(null);
					}
					break;
				case OfflineEditorButtonViewModel offlineEditorButton:
					if (offlineEditorButton.CanExecute())
					{
						offlineEditorButton.Execute(null);
					}
					break;
			}
		}

		#endregion overrides
	}
}
