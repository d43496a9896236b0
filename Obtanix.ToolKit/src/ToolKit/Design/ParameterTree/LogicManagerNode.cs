/*
 * A tree node for a logic-manager parameter. It offers a single "Logic Manager" component. Its
 * default control is a LogicManagerControlDescriptor, identified by the application-wide default
 * identifier for the node's ToolParameterName. The drag path and the component list both build
 * that control through CreateDefaultControlDescriptor.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class LogicManagerNode : ComponentBuildingParameterTreeNode
    {
        private readonly LogicManagerDescriptor _logicMgrDescriptor;
        public const string LogicManagerIdentifier = "Logic Manager";
        public const string LogicManagerImageSource = "/ToolKit;component/Images/LogicMgr.png";
        public LogicManagerNode(string name, ToolParameterName toolParameterName, LogicManagerDescriptor logicMgrDescriptor,
            TreeNode parent, IDescriptorProvider descriptorProvider, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _logicMgrDescriptor = logicMgrDescriptor;
        }

        public override string ImageSource
        {
            get { return LogicManagerImageSource; }
        }
        #region Overrides of ComponentBuildingParameterTreeNode

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            // The identifier comes from ApplicationProperties.Singleton, so the control's
            // identifier depends on that shared application state as well as on the parameter
            // name.
            return new LogicManagerControlDescriptor(ApplicationProperties.Singleton.DefaultParameterIdentifier(ToolParameterName), ToolParameterName, _logicMgrDescriptor);
        }

        protected override void AddComponentsListItemViewModels(ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            // The list entry uses the same label and image constants as the tree node.
            componentViewModels.Add(new ComponentListItemViewModel(LogicManagerIdentifier, LogicManagerImageSource, toolboxItemFactory.Build(ToolParameterName, _logicMgrDescriptor, CreateDefaultControlDescriptor())));
        }

        #endregion
    }
}
