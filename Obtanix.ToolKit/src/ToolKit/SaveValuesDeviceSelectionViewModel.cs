/*
 * Builds one DeviceData row per parameter document passed in and preselects the first row. Each
 * row reads its network device, tool device and application id from the document on every access.
 * Nothing here raises property notifications, so setting SelectedDevice from code is not pushed to
 * the view.
 */
using System.Collections.ObjectModel;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit
{
    public class SaveValuesDeviceSelectionViewModel
    {

        private DeviceData _selectedDevice;

        public SaveValuesDeviceSelectionViewModel(IParameterDocument[] parameterDocuments)
        {
            Devices = new ObservableCollection<DeviceData>();
            foreach (IParameterDocument parameterDocument in parameterDocuments)
            {
                Devices.Add(new DeviceData(parameterDocument));
            }
            // An empty array makes this index throw ArgumentOutOfRangeException, so callers must
            // pass at least one document.
            SelectedDevice = Devices[0];
        }

        public ObservableCollection<DeviceData> Devices
        { get; set; }

        public DeviceData SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
            }
        }

        public class DeviceData
        {
            public DeviceData(IParameterDocument parameterDocument)
            {
                ParameterDocument = parameterDocument;
            }

            /// <summary>
            /// The text is built fresh from the document's session on each read, so it reflects the
            /// session's current values.
            /// </summary>
            public string NetworkDevice
            {
                get { return this.ParameterDocument.Session.DeviceNetworkId.ToString(); }
            }

            public string ToolDevice
            {
                get { return this.ParameterDocument.ToolDeviceToSidSpecificationsMap.Name.ToString(); }
            }

            public string ApplicationId
            {
                get { return this.ParameterDocument.Session.ApplicationId.ToString(); }
            }

            public IParameterDocument ParameterDocument { get; private set; }
        }
    }
}
