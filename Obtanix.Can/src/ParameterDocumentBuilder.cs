/*
 * Creates parameter documents for CAN sessions using whichever application protocol factory was
 * last assigned to ApplicationProtocolFactory. That factory supplies both the parameter builder
 * and the settings saver. Each document receives CreateDeviceSettings as a callback. The callback
 * wraps the document's parameter dictionaries in a DeviceSettings backed by a SettingsSaver.
 */
using System.Collections;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Can
{
    class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        private IApplicationProtocolFactory _applicationProtocolFactory;

        public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            IChangeStatus readOnlyChangeStatus = NullChangeStatus.SINGLETON;
            // Only devices whose non-volatile protocol is AutoReportStatus get their own
            // ChangeStatus; all others share NullChangeStatus.SINGLETON.
            if (session.SidDocument.NonVolatileProtocol == NonVolatileProtocolType.AutoReportStatus)
                readOnlyChangeStatus = new ChangeStatus();
            // ApplicationProtocolFactory must be assigned beforehand (CanNetwork does this while
            // connecting), because its ParameterBuilder is read here.
            return new ParameterDocument(toolDeviceToSpecificationsMap, session, _applicationProtocolFactory.ParameterBuilder, CreateDeviceSettings, readOnlyChangeStatus);
        }

        public IApplicationProtocolFactory ApplicationProtocolFactory
        {
            get { return _applicationProtocolFactory; }
            set { _applicationProtocolFactory = value; }
        }

        IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters, IDictionary lookupTableParameters, IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, ISession session)
        {
            //SettingsSaver needs the parameters in an IEnumerable.  Because IDictionary implements IEnumerable, use its Values property to get the actual IEnumerable of stored parameters.
            SettingsSaver settingsSaver = new SettingsSaver(
                parameters.Values,
                arrayParameters.Values,
                lookupTableParameters.Values,
                logicManagerParameters.Values,
                structureParameters.Values,
                session,
                _applicationProtocolFactory);
            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters, sidDocument, settingsSaver);
        }
    }
}
