/*
 * Property grid editor whose button command looks up the designed device application named by the
 * clicked row and sets its specification through the owning OnlineView.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Input;
using System;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    internal class DeviceApplicationSpecificationEditor : SidSpecificationEditor
    {
        public DeviceApplicationSpecificationEditor()
        {
            InitializeDialog();
        }

        /// <summary>
        /// Initializes the dialog.
        /// </summary>
        private void InitializeDialog()
        {
            ButtonCommand = new DelegateCommand<object>(p =>
            {
                try
                {
                    if (p is IPropertyModel propertyModel)
                    {
                        // The Count check skips empty collections before indexing by the row's
                        // Name.
                        if (propertyModel.Target is DataAccess.DeviceApplications deviceApplication && deviceApplication.Count > 0)
                        {
                            DataAccess.DesignedDeviceApplication selectedApplication = deviceApplication[((IDataModel)propertyModel).Name];
                            if (selectedApplication != null)
                            {
                                // Climbs three parent levels to the grid item whose Value
                                // property, read by reflection, holds the OnlineView.
                                var parent = ((IDataModel)propertyModel).Parent.Parent.Parent;
                                OnlineView onlineView = (OnlineView)parent.GetType().GetProperty("Value").GetValue(parent);
                                // The view model is the DataContext of the DesignToolsView the
                                // OnlineView serves.
                                DesignToolsViewModel viewModel = (DesignToolsViewModel)(((IServiceProvider)onlineView).GetService(typeof(DesignToolsView)) as DesignToolsView).DataContext;

                                SetSpecification(((Node)onlineView).ServiceProvider, viewModel, onlineView, selectedApplication);
                                // A structure refresh makes the grid rebuild the row after the
                                // specification changes.
                                propertyModel.Refresh(PropertyRefreshReason.Structure);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from the lookups or SetSpecification is reported here instead
                    // of leaving the command.
                    ShowErrorMessage(exception);
                }
            });
        }
    }
}
