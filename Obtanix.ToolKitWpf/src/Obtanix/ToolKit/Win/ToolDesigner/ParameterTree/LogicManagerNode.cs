/*
 * Tree node for a logic manager parameter, offering a single Logic Manager component whose icon
 * matches the node's own. The default control and the toolbox item are both built from the
 * parameter name and the logic manager descriptor.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.LogicManager;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class LogicManagerNode : ComponentBuildingParameterTreeNode
    {
        /// <summary>
        /// Passed to both the control descriptor and the toolbox item factory; the base class
        /// receives only the parameter name.
        /// </summary>
        private readonly LogicManagerDescriptor _logicMgrDescriptor;

        public const string LogicManagerIdentifier = "Logic Manager";
        public const string LogicManagerImageSource = "/ToolKit;component/Images/LogicMgr.png";

        public LogicManagerNode(string name, ToolParameterName toolParameterName,
            LogicManagerDescriptor logicMgrDescriptor, TreeNode parent, IDescriptorProvider descriptorProvider,
            System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : base(name, toolParameterName, parent, descriptorProvider, serviceProvider, presentationFactory)
        {
            _logicMgrDescriptor = logicMgrDescriptor;
        }

        public override string ImageSource
        {
            get { return LogicManagerImageSource; }
        }

        protected override IControlDescriptor CreateDefaultControlDescriptor()
        {
            return new LogicManagerControlDescriptor(ToolParameterName, _logicMgrDescriptor);
        }

        /// <summary>
        /// Reuses CreateDefaultControlDescriptor, so the dragged component starts with the same
        /// configuration as the default control, held in a new descriptor instance.
        /// </summary>
        protected override void AddComponentsListItemViewModels(System.Collections.Generic.ICollection<ComponentListItemViewModel> componentViewModels, ToolboxItemFactory toolboxItemFactory)
        {
            componentViewModels.Add(new ComponentListItemViewModel(LogicManagerIdentifier, LogicManagerImageSource, toolboxItemFactory.Build(ToolParameterName, _logicMgrDescriptor, CreateDefaultControlDescriptor())));
        }
    }
}
