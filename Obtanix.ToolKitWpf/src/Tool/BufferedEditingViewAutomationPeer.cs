using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKitWpf.Tool
{
	// FrameworkElementAutomationPeer (FEAP) is the peer for BufferedEditingView
	// Automation Peers: the element in the a11y tree that proxies the UI element for use by a11y tools
	internal class BufferedEditingViewAutomationPeer : FrameworkElementAutomationPeer
	{
		#region data members
		private readonly BufferedEditingView _owner;
		#endregion data members

		#region ctors
		/// <summary>
		/// Sets the automation id on the owning element, so the id appears once the peer has been
		/// created.
		/// </summary>
		public BufferedEditingViewAutomationPeer(BufferedEditingView owner)
			: base(owner)
		{
			_owner = owner;
			// specify that the automation peer for this panel should be given an
			// ID of "BufferedEditingPanel" so that a11y tools can reference the panel
			AutomationProperties.SetAutomationId(_owner, "BufferedEditingPanel");
		}

		#endregion ctors
	}
}
