/*
 * Gives access to the parameters of one device or one settings file by name or by descriptor.
 * Function parameters are reached through a function name or a function descriptor. Writes go
 * through the shared ParameterWriteScheduler, and HasChanged and Changed report unsaved changes.
 * Settings move through IDeviceSettings objects. SaveValues and LockIO report their results
 * through callbacks rather than return values, may prompt the user first, and apply only where
 * SupportsSaveValues or SupportsLockIO hold.
 */
using System;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The parameters of one device (a ParameterDocument over a session) or of one settings file.
    /// Lookups return null for a name the document does not hold.
    /// </summary>
    public partial interface IParameterDocument : IDisposable
    {
        /// <summary>
        /// This property is settable; IsCompatibleWithSession tells whether a given session suits
        /// this document.
        /// </summary>
        ISession Session { get; set; }

        ISidDocument SidDocument { get; }

        ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }

        ParameterWriteScheduler ParameterWriteScheduler { get; }

        bool HasChanged { get; }

        event ChangeStatusEventHandler Changed;

        bool SupportsSaveValues { get; }

        bool SupportsLockIO { get; }

        bool IsCompatibleWithSession(ISession session);

        bool IsAssociatedWithDevice(DeviceName deviceName);

        IBasicParameter Parameter(ParameterName paramName);

        IBasicParameter Parameter(ParameterDescriptor paramDesc);

        /// <summary>
        /// A function parameter can be reached by function name, or by a descriptor obtained from
        /// FunctionDescriptor.
        /// </summary>
        IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName);

        IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName);

        IFunctionDescriptor FunctionDescriptor(ParameterName functionName);

        LookupTableParameter GetTableParameter(ParameterName tableName);

        IArrayParameter GetArrayParameter(ParameterName arrayName);

        IEventStatusParameter GetEventStatusParameter(ParameterName name);

        ILogicManagerParameter GetLogicManagerParameter(ParameterName name);

        StructureParameter GetStructureParameter(ParameterName name);

        /// <summary>
        /// A bit field is identified by the bit's descriptor together with the descriptor of its
        /// bit vector.
        /// </summary>
        BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor);

        IDeviceSettings GetSettingsForRead();

        IDeviceSettings GetSettingsForWrite();

        string[] SearchValue(Regex regex, ParameterName parameterName);

        /// <summary>
        /// Returns a writer aimed at targetParameterDocument; writeFinished, or writeFailed with a
        /// message, reports the outcome.
        /// </summary>
        ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed);

        /// <summary>
        /// Saves the values to non-volatile memory. The prompt callbacks let the user enable or
        /// confirm the operation where the device needs it.
        /// </summary>
        void SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed,
            Action<string, string, Action> promptToEnableSaveValues, Action<string, Action> confirmSaveValues,
            Action<string> saveValuesDisabled);

        void LockIO(Action<SessionRequestResult> lockIOCompleted, Action<string> lockIOFailed,
            Action<string, string, Action> promptToEnableLockIO, Action<string, Action> confirmLockIO,
            Action<string> lockIODisabled);

        string LockIOConfirmationMessage { get; }
    }
}
