using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;
using System;
using System.Windows;
using System.Windows.Threading;
using Obtanix.ToolKitWpf.Utility;
using SciChart.Wpf.UI.Transitionz;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Text;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Interaction logic for BufferedEditingView.xaml
	/// </summary>
	public partial class BufferedEditingView : CanvasContainerView
	{
		#region data fields
		private BufferedEditingViewAutomationPeer _automationPeer;
		#endregion data fields

		#region ctor
		public BufferedEditingView()
		{
			InitializeComponent();
		}

		public BufferedEditingView( WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction )
			: base( presentationFactory, serviceProvider, userInteraction )
		{
			InitializeComponent();
		}

		public override void Dispose()
		{
			_automationPeer = null;
			base.Dispose();
		}
		#endregion ctor

		#region overrides
		/// <summary>
		/// The peer is created once and reused until Dispose clears it.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			if (_automationPeer == null)
			{
				_automationPeer = new BufferedEditingViewAutomationPeer(this);
			}
			return _automationPeer;
		}
		#endregion overrides
	}
}
