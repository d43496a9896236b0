// Built only while Obtanix.Settings (007/023, issue 5) has no project: src/ParameterDocumentBuilder.cs
// gives each document its device settings through Obtanix.Settings.SettingsSaver/DeviceSettings and
// replaces this file as soon as 007_ObtanixSettings/Obtanix.Settings.csproj exists (see Obtanix.Can.csproj).
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
}

namespace Obtanix.Can
{
    /// <summary>
    /// Builds parameter documents with the factory chosen at connect time, without device settings.
    /// </summary>
    class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
        {
            IChangeStatus readOnlyChangeStatus = NullChangeStatus.SINGLETON;
            if (session.SidDocument.NonVolatileProtocol == NonVolatileProtocolType.AutoReportStatus)
                readOnlyChangeStatus = new ChangeStatus();
            return new ParameterDocument(toolDeviceToSpecificationsMap, session, ApplicationProtocolFactory.ParameterBuilder, null, readOnlyChangeStatus);
        }

        public IApplicationProtocolFactory ApplicationProtocolFactory { get; set; }
    }
}
