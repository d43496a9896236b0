using System.Collections;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Tcp
{
    public partial class TcpNetwork
    {
        /// <summary>
        /// The device settings of a document, as the CAN network builds them: read from and written
        /// to the device through Obtanix.Settings, with the factory of the session's protocol.
        /// </summary>
        private IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters,
            IDictionary lookupTableParameters, IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, ISession session)
        {
            var factory = _applicationProtocolFactories.FirstOrDefault(f => f.ParameterBuilder != null && f.ParameterBuilder.IsCompatibleWithSession(session))
                ?? _properties.SelectedProtocol;
            var settingsSaver = new SettingsSaver(parameters.Values, arrayParameters.Values, lookupTableParameters.Values,
                logicManagerParameters.Values, structureParameters.Values, session, factory);
            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters,
                structureParameters, sidDocument, settingsSaver);
        }
    }
}
