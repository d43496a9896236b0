/*
 * Tree node for one panel inside a switchable panel view. Its icon shows whether it is the view
 * descriptor's active panel. It listens to the descriptor's PropertyChanged so the icon updates
 * when the active panel changes, and Dispose removes that handler. Moving panels up or down is not
 * offered.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class SwitchablePanelTreeNode : ContainerTreeNode
	{
        private readonly SwitchablePanelViewDescriptor _switchablePanelViewDescriptor;

        public SwitchablePanelTreeNode(ToolTreeFactory toolTreeFactory,
            SwitchablePanelViewDescriptor switchablePanelViewDescriptor,
            SwitchablePanel switchablePanel,
            ToolGraphTreeNode parent,
            ToolKitSelectionService selectionService,

            ToolDocument toolDocument,
            IUserInteraction userInteraction) : base(toolTreeFactory, () => switchablePanel.DisplayName, switchablePanel, "PanelTreeXAML", parent, selectionService, userInteraction)
            
        {
            _switchablePanelViewDescriptor = switchablePanelViewDescriptor;
            _switchablePanelViewDescriptor.PropertyChanged += SwitchablePanelViewDescriptorPropertyChanged;
            SwitchablePanel = switchablePanel;
            // Registers a type description provider for this panel instance.
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(null, null, 1),
                switchablePanel);
        }

        public override void Dispose()
        {
            base.Dispose();
            _switchablePanelViewDescriptor.PropertyChanged -= SwitchablePanelViewDescriptorPropertyChanged;
        }

        public override string ImageResourceKey
        {
            get
            {
                // Reference comparison: only the exact panel object set as ActivePanel gets the
                // active icon.
                if(_switchablePanelViewDescriptor.ActivePanel != SwitchablePanel)
                {
                    return "PanelTreeXAML";
                }

                return "ActivePanelTreeXAML";
            }
        }
        public SwitchablePanel SwitchablePanel { get; }

        public override bool IsMoveUpSupported => false;
        public override bool IsMoveDownSupported => false;

        private void SwitchablePanelViewDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other descriptor properties are ignored, so only ActivePanel changes refresh the
            // icon.
            if (e.PropertyName.Equals(nameof(SwitchablePanelViewDescriptor.ActivePanel)))
            {
                SignalPropertyChanged(nameof(ImageResourceKey));
            }
        }
	}
}
