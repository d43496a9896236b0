/*
 * Side-panel parameter tree in which the user picks parameters of one device and hands them on as
 * tool parameters. Each selected descriptor is keyed by a ToolParameterName built from DeviceName
 * and the descriptor's name, and the resulting dictionary is passed out through
 * AddParametersRequested. Closing is likewise only signalled through an event. Every selection
 * change also asks the user-interaction service for a UI update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class SidePanelParameterTreeViewModel : SearchableParameterTreeViewModel
    {
        private readonly IUserInteraction _userInteraction;

        public event Action CloseParametersRequested;
        public event Action<IDictionary<ToolParameterName, IParameterDescriptor>> AddParametersRequested;

        public SidePanelParameterTreeViewModel(
            IEnumerable<IParameterDescriptor> parameterDescriptors,
            DeviceName deviceName,
            IDescriptorProvider descriptorProvider,
            IUserInteraction userInteraction)
            : base(parameterDescriptors)
        {
            DeviceName = deviceName;
            DescriptorProvider = descriptorProvider;
            _userInteraction = userInteraction;
        }

        public DeviceName DeviceName { get; }
        public IDescriptorProvider DescriptorProvider { get; }

        public void CloseParameters()
        {
            CloseParametersRequested?.Invoke();
        }

        public bool CanAddSelectedTreeItems()
        {
            return SelectedItemsCount > 0; 
        }

        public void AddSelectedTreeItems()
        {
            var parametersToAdd = new Dictionary<ToolParameterName, IParameterDescriptor>();
            foreach (var parameterDescriptor in SelectedParameterDescriptors)
            {
                // Dictionary.Add throws ArgumentException if two selected descriptors give equal
                // ToolParameterName keys. If AddParametersRequested has no handler, the dictionary
                // is built and then dropped.
                parametersToAdd.Add(new ToolParameterName(DeviceName, parameterDescriptor.Name),
                    parameterDescriptor);
            }
            AddParametersRequested?.Invoke(parametersToAdd);
        }

        public void AddSelectedTreeItem()
        {
            // Adds only when exactly one item is selected and it is not a folder. With one
            // parameter selected, that parameter is added; with one folder selected, or with two
            // items, nothing happens.
            if (SelectedItemsCount != 1 ||
                ParameterTree.SelectedItems.Any(node => node is FolderTreeNode))
            {
                return;
            }

            AddSelectedTreeItems();
        }

        protected override void NotifySelectedItemChanged()
        {
            base.NotifySelectedItemChanged();
            // Runs after the base notification, so the tree's selection state is already current
            // when the UI update is requested.
            _userInteraction.RequestUIUpdate();
        }
    }
}
