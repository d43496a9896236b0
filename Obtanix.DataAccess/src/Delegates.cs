using System;
using System.Collections;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>Raised when a session connects; wasReconnecting is true on every connect after the first.</summary>
    public delegate void SessionConnectedDelegate(ISession session, bool wasReconnecting);

    /// <summary>The handler answers by calling credentialsSupplied.</summary>
    public delegate void SessionCredentialsRequiredDelegate(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied);

    /// <summary>The handler answers by calling fingerPrintConfirmed (spelling kept from its callers).</summary>
    public delegate void SessionFingerPrintConfirmationRequiredDelegete(ISession session, FingerPrint fingerPrint, Action<FingerPrint> fingerPrintConfirmed);

    public delegate void GetRunStatusResult(SessionRequestResult result, bool isRunning);

    public delegate void WriteFinishedDelegate(bool didSucceed);

    public delegate void SaveFailedDelegate(string failure);

    /// <summary>Raised by a change status; the sender is the object whose change state changed.</summary>
    public delegate void ChangeStatusEventHandler(object sender);

    /// <summary>Called by a device settings reader after each setting it read from the device.</summary>
    public delegate void SaveSettingDelegate(bool succeeded, ParameterName parameterName);

    /// <summary>Called by a device settings writer after each setting it wrote to the device.</summary>
    public delegate void WriteSettingDelegate(WriteSettingResult result, ParameterName parameterName);

    /// <summary>Builds the device settings of a parameter document from its parameter tables.</summary>
    public delegate IDeviceSettings CreateDeviceSettingsDelegate(IParameterDocument parameterDocument, IDictionary parameters,
        IDictionary arrayParameters, IDictionary lookupTableParameters, IDictionary logicManagerParameters,
        IDictionary structureParameters, ISidDocument sidDocument, ISession session);
}
