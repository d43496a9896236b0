#region

using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

#endregion

namespace Obtanix.ToolKitWpf.Tool
{
/// <summary>   Parameter group view automation peer. </summary>
    class ParameterGroupViewAutomationPeer : FrameworkElementAutomationPeer
    {

        private readonly ParameterGroupView _owner;


        /// <summary>   Initializes a new instance of the ParameterGroupViewAutomationPeer class. </summary>
        /// <param name="owner">    The owner. </param>
        public ParameterGroupViewAutomationPeer(ParameterGroupView owner)
            : base(owner)
        {
            _owner = owner;
            // The fixed automation id is the same for every parameter group, so UI automation
            // cannot tell groups apart by this id alone.
            AutomationProperties.SetAutomationId(_owner, "ParameterGroup");
        }

        
    }
}
