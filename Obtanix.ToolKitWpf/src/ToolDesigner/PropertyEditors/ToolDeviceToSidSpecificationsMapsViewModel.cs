/*
 * Builds one ToolDeviceToSpecificationsMapViewModel per device map in a
 * ToolDeviceToSidSpecificationsMaps collection. All of them share a single static
 * SidSpecSelectorPropertiesViewModel, so one SID selector serves every device and every editor
 * instance. Dispose passes disposal on to each child.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class ToolDeviceToSidSpecificationsMapsViewModel : IDisposable
    {
        // Fields
        private static Obtanix.ToolKit.SidSelection.SidSpecSelectorPropertiesViewModel SidSpecSelectorPropertiesViewModel;

        private readonly ToolDeviceToSidSpecificationsMaps _toolDeviceToSidSpecificationsMaps;
        private readonly BaseView _view;
        private List<ToolDeviceToSpecificationsMapViewModel> _toolDeviceToSpecificationsMapViewModels = new List<ToolDeviceToSpecificationsMapViewModel>();

        // Methods
        public ToolDeviceToSidSpecificationsMapsViewModel(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, BaseView view, IUserInteraction userInteraction)
        {
            _toolDeviceToSidSpecificationsMaps = toolDeviceToSidSpecificationsMaps;
            _view = view;
            // The selector is created once, with the view of the first instance, and later
            // instances reuse it.
            if (SidSpecSelectorPropertiesViewModel == null)
            {
                SidSpecSelectorPropertiesViewModel = new ToolKit.SidSelection.SidSpecSelectorPropertiesViewModel(view);
            }
            // Each new instance replaces the shared selector's user interaction with its own.
            SidSpecSelectorPropertiesViewModel.SetUserInteraction(userInteraction);
            foreach (ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in _toolDeviceToSidSpecificationsMaps)
            {
                // Children are created in the collection's enumeration order.
                _toolDeviceToSpecificationsMapViewModels.Add(new ToolDeviceToSpecificationsMapViewModel(toolDeviceToSidSpecificationsMap, SidSpecSelectorPropertiesViewModel, _view, userInteraction));
            }
        }

        public void Dispose()
        {
            // Disposing the children detaches their handlers from the device maps and the shared
            // selector.
            foreach (ToolDeviceToSpecificationsMapViewModel toolDeviceToSpecificationsMap in _toolDeviceToSpecificationsMapViewModels)
            {
                toolDeviceToSpecificationsMap.Dispose();
            }
        }

        // Properties
        public List<ToolDeviceToSpecificationsMapViewModel> ToolDeviceToSpecificationsMaps => _toolDeviceToSpecificationsMapViewModels;
    }
}
