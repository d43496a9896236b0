/*
 * Wraps one settings file built against a SID document so automation code can create, load, edit,
 * save and merge settings by name. The constructors build the file either with every parameter
 * from the given groups, as an empty file, or by reading it from disk; the loading path also
 * checks the file version and its compatibility with the SID. Setters turn typed values into
 * invariant-culture TextValue text, check that text against the parameter and then write it, while
 * getters turn the stored text back into typed or primitive values. GetMergeEnumerator checks the
 * SID identifier held in a programming file, then walks the parameters to produce address and
 * encoded-byte pairs in the SID's byte order. A tray icon stays visible from construction until
 * Dispose, which releases the file and the icon and clears the SID reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;
using Obtanix.Utility;

namespace Obtanix.Automation
{
    /// <summary>
    /// Every lookup first resolves a descriptor from one of the SID document's four descriptor
    /// tables, then fetches the matching parameter from the settings file by the descriptor's Name.
    /// </summary>
    public class Settings : IDisposable, ISettingsWrite1
    {
        /// <summary>
        /// Tooltip text for the tray icon created in SetupNotifyIcon.
        /// </summary>
        internal const string Text = "ToolKit Automation - Creating Settings File";
        /// <summary>
        /// Thrown by the empty-file constructor and by every add and remove path when the SID's
        /// AllowPartialSettingsCreation is anything other than Yes.
        /// </summary>
        private const string SidNotAllowPartialMessage = "Sid file does not allow partial settings";

        /// <summary>
        /// Assigned in every constructor, and disposed and set to null in Dispose, so any member
        /// that reaches through it after Dispose hits a null reference.
        /// </summary>
        private SettingsFile _settingsFile;
        private ISidDocument _sidDocument;
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// Round-trip format string used for float and double values, both in SetValue(float) and
        /// in GetTextValue.
        /// </summary>
        private static readonly string RoundTripFormat = "r";

        /// <summary>
        /// One item yielded by GetMergeEnumerator: Address comes from the parameter or array
        /// descriptor, and Value holds the bytes encoded in the SID's byte order.
        /// </summary>
        public struct AddressValuePair
        {
            public uint Address;
            public byte[] Value;

            public AddressValuePair(uint address, byte[] value)
            {
                Address = address;
                Value = value;
            }
        }

        /// <summary>
        /// Builds the settings file straight from the SID and the given groups, with no
        /// partial-settings check because the file is not partial.
        /// </summary>
        internal Settings(ISidDocument sidDocument, ICollection<GroupDescriptor> groups)
        {
            SetupNotifyIcon();
            _sidDocument = sidDocument;
            _settingsFile = new SettingsFile(_sidDocument, groups);
        }

        /// <summary>
        /// When createEmptySettings is false, the result is the same as the two-argument
        /// constructor.
        /// </summary>
        internal Settings(ISidDocument sidDocument, ICollection<GroupDescriptor> groups, bool createEmptySettings)
        {
            SetupNotifyIcon();

            _sidDocument = sidDocument;
            // The full file is always built first, because the empty file is made from it as a
            // template.
            SettingsFile settingsFile = new SettingsFile(_sidDocument, groups);

            if (createEmptySettings)
            {
                // An empty file is only allowed when the SID permits partial settings; otherwise
                // this throws before _settingsFile is assigned.
                if (sidDocument.AllowPartialSettingsCreation != PartialSettingsAllowed.Yes)
                {
                    throw new Exception(SidNotAllowPartialMessage);
                }

                // No default settings.  So we'll create an empty setting file.
                _settingsFile = new SettingsFile(settingsFile, new List<IParameter>());
            }
            else
            {
                // When no empty file is requested, the full file from the groups is used as it is.
                _settingsFile = settingsFile;
            }
        }

        /// <summary>
        /// Loads an existing settings file from disk and throws InvalidOperationException if its
        /// version or its SID compatibility check fails.
        /// </summary>
        internal Settings(string filePath, ISidDocument sidDocument)
        {
            SetupNotifyIcon();
            _settingsFile = new SettingsFile(filePath);

            // A little weird, cannot do a ".Result" because it's scheduled on the same thread as we are (deadlock).
            // Added the "await" keyword within the task, which causes it to continue processing on a thread pool thread.
            Task.Run(async () => await _settingsFile.ReadAsync(null)).GetAwaiter().GetResult();

            // The version is only known after the read above, so this check has to follow it.
            if (!SettingsFile.IsSupportedVersion(_settingsFile.Version))
            {
                // The path is written to the trace only; the thrown message leaves it out.
                System.Diagnostics.Trace.WriteLine("Settings file version is not supported in " + filePath, "Settings");
                throw new InvalidOperationException("Settings file version is not supported");
            }

            _sidDocument = sidDocument;
            // Compatibility is checked against the passed SID after the version check, so a file
            // with an unsupported version reports that error first.
            if (!_settingsFile.IsCompatibleWith(_sidDocument))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Settings file {0} and SID document are not compatible", filePath), "Settings");
                throw new InvalidOperationException("The settings file and SID document are not compatible");
            }
        }

        /// <summary>
        /// Called first by every constructor, so the icon shows even while the constructor is still
        /// building or loading the file.
        /// </summary>
        private void SetupNotifyIcon()
        {
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = Properties.Resources.ToolKit;
            _notifyIcon.Visible = true;
            _notifyIcon.Text = Text;
            // The single menu entry calls Dispose, which closes the settings file and removes the
            // icon; the instance cannot be used afterwards.
            _notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(new MenuItem[]
            {
                new MenuItem("&Close Settings File",(sender, e) => Dispose()),
            });
        }

        /// <summary>
        /// Each field is checked and then set to null, so a second call from code or from the tray
        /// menu does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_settingsFile != null)
            {
                _settingsFile.Dispose();
                _settingsFile = null;
            }

            if (_notifyIcon != null)
            {
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }

            _sidDocument = null;
        }

        /// <summary>
        /// If the name already exists in any descriptor table, this returns without touching the
        /// existing value and without checking the partial-settings rule.
        /// </summary>
        public void AddSetting(string settingName)
        {
            if (SettingExists(settingName))
            {
                return;
            }

            // Only a setting that is not yet in the file needs the partial-settings permission.
            if (_sidDocument.AllowPartialSettingsCreation != PartialSettingsAllowed.Yes)
            {
                throw new Exception(SidNotAllowPartialMessage);
            }

            // The setting is added with the initial values the SID gives it; GetDescriptor throws
            // if the name is not a plain parameter descriptor.
            _settingsFile.AddSettingsWithInitialValues(new List<IParameterDescriptor> { GetDescriptor(settingName) }, _sidDocument);
        }

        /// <summary>
        /// Same flow as AddSetting(string), but the descriptor must come from the SID's array
        /// table.
        /// </summary>
        public void Add1DArraySetting(string settingName)
        {
            if (SettingExists(settingName))
            {
                return;
            }

            if (_sidDocument.AllowPartialSettingsCreation != PartialSettingsAllowed.Yes)
            {
                throw new Exception(SidNotAllowPartialMessage);
            }

            _settingsFile.AddSettingsWithInitialValues(new List<IParameterDescriptor> { GetArrayDescriptor(settingName) }, _sidDocument);
        }

        /// <summary>
        /// Same flow as AddSetting(string), but the descriptor must come from the lookup-table
        /// table.
        /// </summary>
        public void AddLookupTableSetting(string settingName)
        {
            if (SettingExists(settingName))
            {
                return;
            }

            if (_sidDocument.AllowPartialSettingsCreation != PartialSettingsAllowed.Yes)
            {
                throw new Exception(SidNotAllowPartialMessage);
            }

            _settingsFile.AddSettingsWithInitialValues(new List<IParameterDescriptor> { GetLookupTableDescriptor(settingName) }, _sidDocument);
        }

        /// <summary>
        /// Same flow as AddSetting(string), but the descriptor must come from the logic-manager
        /// table.
        /// </summary>
        public void AddLogicManagerSetting(string settingName)
        {
            if (SettingExists(settingName))
            {
                return;
            }

            if (_sidDocument.AllowPartialSettingsCreation != PartialSettingsAllowed.Yes)
            {
                throw new Exception(SidNotAllowPartialMessage);
            }

            _settingsFile.AddSettingsWithInitialValues(new List<IParameterDescriptor> { GetLogicManagerDescriptor(settingName) }, _sidDocument);
        }

        /// <summary>
        /// The typed overloads add the setting if it is missing and then always write the value, so
        /// an existing setting is overwritten rather than skipped.
        /// </summary>
        public void AddSetting(string settingName, bool value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        /// <summary>
        /// As with bool, the add step does nothing for an existing setting but the value is still
        /// written.
        /// </summary>
        public void AddSetting(string settingName, short value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        public void AddSetting(string settingName, int value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        public void AddSetting(string settingName, byte value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        public void AddSetting(string settingName, ushort value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        public void AddSetting(string settingName, uint value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        /// <summary>
        /// The float goes through SetValue, which writes it with the round-trip format so no
        /// precision is lost.
        /// </summary>
        public void AddSetting(string settingName, float value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        public void AddSetting(string settingName, decimal value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        /// <summary>
        /// The date is written as invariant-culture text by SetValue(string, DateTime).
        /// </summary>
        public void AddSetting(string settingName, DateTime value)
        {
            AddSetting(settingName);
            SetValue(settingName, value);
        }

        /// <summary>
        /// The string is written as given; the parameter's IsValidValue check in
        /// ValidateAndSetValue decides whether it is accepted.
        /// </summary>
        public void AddStringSetting(string settingName, string value)
        {
            AddSetting(settingName);
            SetStringValue(settingName, value);
        }

        /// <summary>
        /// Enumerated values are passed as their text, with no conversion; ValidateAndSetValue
        /// rejects text the parameter does not accept.
        /// </summary>
        public void AddEnumeratedSetting(string settingName, string value)
        {
            AddSetting(settingName);
            SetEnumeratedValue(settingName, value);
        }

        /// <summary>
        /// Adds the array setting if missing, then writes values from position index onward.
        /// </summary>
        public void Add1DArraySetting<T>(string settingName, T[] values, uint index = 0)
        {
            Add1DArraySetting(settingName);
            Set1DArrayValues(settingName, values, index);
        }

        /// <summary>
        /// Adds the lookup table if missing; null arrays leave that part of the table unchanged.
        /// </summary>
        public void Add2DLookupTableSetting<T1, T2>(string settingName, T1[] indexArrayValues = null, uint indexArrayIndex = 0, T2[] outputArrayValues = null, uint outputArrayIndex = 0)
        {
            AddLookupTableSetting(settingName);
            Set2DLookupTableValue(settingName, indexArrayValues, indexArrayIndex, outputArrayValues, outputArrayIndex);
        }

        /// <summary>
        /// Horizontal and vertical index values go to different index arrays; see
        /// Set3DLookupTableValue.
        /// </summary>
        public void Add3DLookupTableSetting<T1, T2, T3>(string settingName, T1[] horizontalIndexArrayValues = null, uint horizontalIndexArrayIndex = 0, T2[] verticalIndexArrayValues = null, uint verticalIndexArrayIndex = 0, T3[] outputArrayValues = null, uint outputArrayIndex = 0)
        {
            AddLookupTableSetting(settingName);
            Set3DLookupTableValue(settingName, horizontalIndexArrayValues, horizontalIndexArrayIndex, verticalIndexArrayValues, verticalIndexArrayIndex, outputArrayValues, outputArrayIndex);
        }

        /// <summary>
        /// Adds the logic-manager setting if missing, then parses and writes all operators,
        /// selectors and delays.
        /// </summary>
        public void AddLogicManagerSetting(string settingName, string inputSelector1, string inputSelector2, string inputSelector3, string unaryOperator1, string unaryOperator2, string unaryOperator3, string binaryOperator1, string binaryOperator2, uint delayOn = 0, uint delayOff = 0)
        {
            AddLogicManagerSetting(settingName);
            SetLogicManagerValue(settingName, inputSelector1, inputSelector2, inputSelector3, unaryOperator1, unaryOperator2, unaryOperator3, binaryOperator1, binaryOperator2, delayOn, delayOff);
        }

        /// <summary>
        /// Removing a name that is not in the file does nothing, and in that case the
        /// partial-settings rule is not checked.
        /// </summary>
        public void RemoveSetting(string settingName)
        {
            if (!SettingExists(settingName))
            {
                return;
            }

            if (_sidDocument.AllowPartialSettingsCreation != PartialSettingsAllowed.Yes)
            {
                throw new Exception(SidNotAllowPartialMessage);
            }

            // Removal is by a new ParameterName built from the string, so the text must match the
            // name used when the setting was added.
            _settingsFile.RemoveSetting(new ParameterName(settingName));
        }

        /// <summary>
        /// Returns false for any exception, so an unknown name and a failure inside the settings
        /// file lookup look the same to the caller.
        /// </summary>
        public bool SettingExists(string settingName)
        {
            try
            {
                // The descriptor is searched in the parameter, lookup-table, array and
                // logic-manager tables, in that order.
                IParameterDescriptor descriptor = GetParameterDescriptor(settingName);
                return _settingsFile.SettingExists(descriptor.Name);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Throws ArgumentException with the reported failure text; the new FilePath stays on the
        /// file even when the save fails.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            string saveFailure = null;
            _settingsFile.FilePath = filePath;
            // The check below only sees a failure reported through this callback before Save
            // returns.
            _settingsFile.Save(
                () => { },
                failure =>
                {
                    saveFailure = failure;
                });

            if (saveFailure != null)
            {
                throw new ArgumentException("Save Failed: " + saveFailure);
            }
        }

        /**
         * <summary>
         * Determines if the SID identifier and programming file identifier are the same
         * </summary>
         * 
         * \param[in] getSidIdentifier    Delegate that returns the SID identifier of the programming file for a given address
         */
        public bool IsCompatibleProgrammingFile(Func<uint, string> getSidIdentifier)
        {
            // On a match the private overload sets the message to null, and that null is still
            // passed to the trace.
            string errorMessage;
            bool retVal = IsCompatibleProgrammingFile(getSidIdentifier, out errorMessage);
            System.Diagnostics.Trace.WriteLine(errorMessage, "Settings.IsCompatibleWithProgramFile");
            return retVal;
        }

        /// <summary>
        /// Throws with the mismatch text if the identifiers differ; otherwise all pairs are built
        /// up front and the enumerator walks that finished list.
        /// </summary>
        public IEnumerator<AddressValuePair> GetMergeEnumerator(Func<uint, string> getSidIdentifier)
        {
            string errorMessage;
            if (!IsCompatibleProgrammingFile(getSidIdentifier, out errorMessage))
            {
                throw new Exception(errorMessage);
            }

            List<AddressValuePair> addressValuePairs = new List<AddressValuePair>();
            // A SID with IsMostSignificantByteFirst set to true gives isLittleEndian false, so
            // values are encoded big-endian; any other setting gives little-endian.
            AddSettings(addressValuePairs, _sidDocument.IsMostSignificantByteFirst == false);
            return addressValuePairs.GetEnumerator();
        }

        /// <summary>
        /// Reads the identifier the programming file holds at the SID's IdentifierAddress and
        /// compares it with the SID's own Identifier.
        /// </summary>
        private bool IsCompatibleProgrammingFile(Func<uint, string> getSidIdentifier, out string error)
        {
            // Without an identifier address there is nothing to read, so the file counts as
            // incompatible.
            if (!_sidDocument.IdentifierAddress.HasValue)
            {
                error = "The SID does not have an address for the SID identifier";
                return false;
            }

            string fileIdentifier = getSidIdentifier.Invoke(_sidDocument.IdentifierAddress.Value);

            // String.Equals is an ordinal, case-sensitive comparison, and a null result from the
            // delegate never matches, so it produces the mismatch message.
            error = _sidDocument.Identifier.ToString().Equals(fileIdentifier) ? null : ("Programming file SID identifier (" + fileIdentifier + ") does not match SID (" + _sidDocument.Identifier?.ToString() + ").");
            return error == null;
        }

        /// <summary>
        /// Looks only in the plain parameter table; a null or non-descriptor result throws, so
        /// array, lookup-table and logic-manager names fail here.
        /// </summary>
        private IParameterDescriptor GetDescriptor(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            IParameterDescriptor descriptor = _sidDocument.ParameterDescriptors[name] as IParameterDescriptor;
            if (descriptor == null)
            {
                throw new Exception("Setting descriptor not found: " + settingName);
            }
            return descriptor;
        }

        /// <summary>
        /// Same pattern as GetDescriptor, but using the SID's array descriptor table.
        /// </summary>
        private IParameterDescriptor GetArrayDescriptor(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            IParameterDescriptor descriptor = _sidDocument.ArrayDescriptors[name] as IParameterDescriptor;
            if (descriptor == null)
            {
                throw new Exception("Array descriptor not found: " + settingName);
            }
            return descriptor;
        }

        /// <summary>
        /// Same pattern as GetDescriptor, but using the lookup-table descriptor table.
        /// </summary>
        private IParameterDescriptor GetLookupTableDescriptor(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            IParameterDescriptor descriptor = _sidDocument.LookupTableDescriptors[name] as IParameterDescriptor;
            if (descriptor == null)
            {
                throw new Exception("LookupTable descriptor not found: " + settingName);
            }
            return descriptor;
        }

        /// <summary>
        /// Same pattern as GetDescriptor, but using the logic-manager descriptor table.
        /// </summary>
        private IParameterDescriptor GetLogicManagerDescriptor(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            IParameterDescriptor descriptor = _sidDocument.LogicManagerDescriptors[name] as IParameterDescriptor;
            if (descriptor == null)
            {
                throw new Exception("LogicManager descriptor not found: " + settingName);
            }
            return descriptor;
        }

        /// <summary>
        /// The descriptor can exist in the SID while the setting is missing from the file, for
        /// example in a partial file, and that case throws here.
        /// </summary>
        private IParameter GetSetting(IParameterDescriptor descriptor)
        {
            IParameter setting = _settingsFile.GetIParameter(descriptor.Name);
            if (setting == null)
            {
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName);
            }
            return setting;
        }

        /// <summary>
        /// Only basic parameters are accepted, and the value is checked with IsValidValue before
        /// WriteValue, so rejected text is never written.
        /// </summary>
        private void ValidateAndSetValue(IParameter setting, TextValue value)
        {
            if (!(setting is IBasicParameter))
            {
                throw new Exception("Setting is not a supported type: " + setting.Name.DisplayName);
            }

            IBasicParameter basicParameter = (IBasicParameter)setting;
            if (!basicParameter.IsValidValue(value))
            {
                throw new Exception(string.Format("Value {0} is not valid for setting {1}.", value, setting.Name.DisplayName));
            }
            basicParameter.WriteValue(value, null, null);
        }

        /// <summary>
        /// Reads the stored text and converts it to T through the private TextValue overload, which
        /// chooses a conversion by T's TypeCode.
        /// </summary>
        public T GetValue<T>(string settingName) where T : IConvertible
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            if (!(setting is IBasicParameter))
            {
                throw new Exception("Setting is not a supported type: " + setting.Name.DisplayName);
            }

            IBasicParameter basicParameter = (IBasicParameter)setting;
            return GetValue<T>(basicParameter.TextValue);
        }

        /// <summary>
        /// The result type follows the SID's declared data type through ConvertToPrimitive, not a
        /// type the caller chooses.
        /// </summary>
        public IConvertible GetValue(string settingName)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            if (!(setting is IBasicParameter))
            {
                throw new Exception("Setting is not a supported type: " + setting.Name.DisplayName);
            }

            IBasicParameter basicParameter = (IBasicParameter)setting;
            return ((IBasicDataTypeDescriptor)basicParameter.Descriptor.DataTypeDescriptor).ConvertToPrimitive(
                basicParameter.TextValue);
        }

        /// <summary>
        /// Any failure is rethrown as "Unable to convert" with the original as inner exception,
        /// including the unsupported-type error from the default branch.
        /// </summary>
        private T GetValue<T>(TextValue textValue) where T : IConvertible
        {
            try
            {
                // For example, GetValue<int> gives TypeCode.Int32 and calls AsInt; the (T)(object)
                // boxing is needed because a generic T cannot be cast directly from int.
                switch (Type.GetTypeCode(typeof(T)))
                {
                    case TypeCode.Boolean: return (T)(object)textValue.AsBoolean();
                    case TypeCode.SByte: return (T)(object)textValue.AsSByte();
                    case TypeCode.Byte: return (T)(object)textValue.AsByte();
                    case TypeCode.Int16: return (T)(object)textValue.AsShort();
                    case TypeCode.UInt16: return (T)(object)textValue.AsUShort();
                    case TypeCode.Int32: return (T)(object)textValue.AsInt();
                    case TypeCode.UInt32: return (T)(object)textValue.AsUInt();
                    case TypeCode.Int64: return (T)(object)textValue.AsLong();
                    case TypeCode.UInt64: return (T)(object)textValue.AsULong();
                    case TypeCode.Single: return (T)(object)textValue.AsFloat();
                    case TypeCode.Double: return (T)(object)textValue.AsDouble();
                    case TypeCode.Decimal: return (T)(object)textValue.AsDecimal();
                    case TypeCode.DateTime: return (T)(object)textValue.AsDateTime();
                    case TypeCode.String: return (T)(object)textValue.AsString();
                    // Char, Object, DBNull and Empty type codes have no converter and end up here.
                    default:
                        throw new Exception("Converting to : " + typeof(T)?.ToString() + " is not supported");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to convert setting value to : " + typeof(T)?.ToString(), e);
            }
        }

        /// <summary>
        /// Every SetValue overload formats with the invariant culture, so 1.5 is written as "1.5"
        /// on any machine, and a bool as "True" or "False".
        /// </summary>
        public void SetValue(string settingName, bool value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, short value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, int value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, byte value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, ushort value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, uint value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Float is the only overload here that uses the round-trip format; the other overloads use
        /// the default format.
        /// </summary>
        public void SetValue(string settingName, float value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(RoundTripFormat, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, decimal value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The invariant culture's general DateTime pattern is month/day/year followed by a 24-hour
        /// time.
        /// </summary>
        public void SetValue(string settingName, DateTime value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)),
                new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// No conversion is done; null or text the parameter does not accept is left to
        /// IsValidValue and TextValue.
        /// </summary>
        public void SetStringValue(string settingName, string value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)), new TextValue(value));
        }

        public void SetEnumeratedValue(string settingName, string value)
        {
            ValidateAndSetValue(GetSetting(GetDescriptor(settingName)), new TextValue(value));
        }

        /// <summary>
        /// Writes the converted values starting at element index; for example, index 2 with three
        /// values writes elements 2, 3 and 4 and leaves the rest unchanged.
        /// </summary>
        public void Set1DArrayValues<T>(string settingName, T[] values, uint index = 0)
        {
            IArrayParameter arrayParameter = GetArrayParameter(settingName);
            // Each element is formatted by GetTextValue and gathered into one compound TextValue
            // whose Elements are then written.
            TextValue textValues = new TextValue(values.Select((T arrayValue) => GetTextValue(arrayValue)).ToArray());
            arrayParameter.WriteValues(index, textValues.Elements, null, null);
        }

        /// <summary>
        /// Converts each stored element to T in order with the same TypeCode switch used for single
        /// values.
        /// </summary>
        public T[] Get1DArrayValues<T>(string settingName) where T : IConvertible
        {
            IArrayParameter arrayParam = GetArrayParameter(settingName);
            return GetArrayParameterValues<T>(arrayParam);
        }

        /// <summary>
        /// Converts the whole array through the SID's compound data type, so element types follow
        /// the descriptor.
        /// </summary>
        public IConvertible[] Get1DArrayValues(string settingName)
        {
            IArrayParameter arrayParam = GetArrayParameter(settingName);
            return ((ICompoundDataTypeDescriptor)arrayParam.Descriptor.DataTypeDescriptor).ConvertToPrimitive(arrayParam.TextValue);
        }

        /// <summary>
        /// The name must be in the SID's array table and the array must be present in the settings
        /// file; otherwise this throws.
        /// </summary>
        private IArrayParameter GetArrayParameter(string settingName)
        {
            IParameterDescriptor descriptor = GetArrayDescriptor(settingName);
            IArrayParameter setting = _settingsFile.GetArrayParameter(descriptor.Name);
            if (setting == null)
            {
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName);
            }
            return setting;
        }

        /// <summary>
        /// Checks the runtime type of the boxed value in order, so each common primitive gets the
        /// same invariant formatting as the matching SetValue overload.
        /// </summary>
        private TextValue GetTextValue(object value)
        {
            if (value is bool)
            {
                return new TextValue(((bool)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is short)
            {
                return new TextValue(((short)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is int)
            {
                return new TextValue(((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is byte)
            {
                return new TextValue(((byte)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is ushort)
            {
                return new TextValue(((ushort)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is uint)
            {
                return new TextValue(((uint)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is float)
            {
                // The "r" round-trip format keeps every significant digit of a float or double, so
                // reading the text back yields the same value that was written.
                return new TextValue(((float)value).ToString(RoundTripFormat, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is double)
            {
                // Double gets the round-trip format for the same reason as float.
                return new TextValue(((double)value).ToString(RoundTripFormat, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is decimal)
            {
                return new TextValue(((decimal)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (value is DateTime)
            {
                return new TextValue(((DateTime)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            // Other formattable types are written with the invariant culture; the rest fall back
            // to their default ToString.
            if (value is IFormattable)
            {
                return new TextValue(((IFormattable)value).ToString(null, System.Globalization.CultureInfo.InvariantCulture));
            }
            return new TextValue(value.ToString());
        }

        /// <summary>
        /// A null array is skipped, so the index values and the output values can be updated on
        /// their own; a 2D table's single index array is at IndexArrays[0].
        /// </summary>
        public void Set2DLookupTableValue<T1, T2>(string settingName, T1[] indexArrayValues = null, uint indexArrayIndex = 0, T2[] outputArrayValues = null, uint outputArrayIndex = 0)
        {
            LookupTableParameter tableParameter = GetLookupTableParameter(settingName);

            if (indexArrayValues != null)
            {
                TextValue textValues =
                    new TextValue(indexArrayValues.Select((T1 arrayValue) => GetTextValue(arrayValue)).ToArray());
                // Index values are written starting at indexArrayIndex, and the other elements of
                // that array are left unchanged.
                tableParameter.IndexArrays[0].WriteValues(indexArrayIndex,
                    textValues.Elements, null, null);
            }

            if (outputArrayValues != null)
            {
                TextValue textValues =
                    new TextValue(outputArrayValues.Select((T2 arrayValue) => GetTextValue(arrayValue)).ToArray());
                // Output values are written starting at outputArrayIndex, in the same way as the
                // index values.
                tableParameter.OutputArray.WriteValues(outputArrayIndex, textValues.Elements, null, null);
            }
        }

        /// <summary>
        /// The result has the same length as the stored array, and one bad element fails the whole
        /// conversion.
        /// </summary>
        private T[] GetArrayParameterValues<T>(IArrayParameter arrayParameter) where T : IConvertible
        {
            TextValue[] textArray = arrayParameter.TextValue.Elements;
            T[] resultArray = new T[textArray.Length];
            for (int i = 0; i < textArray.Length; i++)
            {
                resultArray[i] = GetValue<T>(textArray[i]);
            }
            return resultArray;
        }

        /// <summary>
        /// The name must be in the SID's lookup-table table and the table must be present in the
        /// settings file; otherwise this throws.
        /// </summary>
        private LookupTableParameter GetLookupTableParameter(string settingName)
        {
            IParameterDescriptor descriptor = GetLookupTableDescriptor(settingName);

            LookupTableParameter setting = _settingsFile.GetTableParameter(descriptor.Name);
            if (setting == null)
            {
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName);
            }
            return setting;
        }

        /// <summary>
        /// Horizontal index values go to IndexArrays[1] and vertical index values to
        /// IndexArrays[0]; swapping these would write the axes into the wrong arrays.
        /// </summary>
        public void Set3DLookupTableValue<T1, T2, T3>(string settingName,
            T1[] horizontalIndexArrayValues = null,
            uint horizontalIndexArrayIndex = 0, T2[] verticalIndexArrayValues = null,
            uint verticalIndexArrayIndex = 0,
            T3[] outputArrayValues = null, uint outputArrayIndex = 0)
        {
            IParameterDescriptor descriptor = GetLookupTableDescriptor(settingName);

            // The table is fetched with the same lookup and the same not-found exception as
            // GetLookupTableParameter.
            LookupTableParameter lookupTableParameter = _settingsFile.GetTableParameter(descriptor.Name);
            if (lookupTableParameter == null)
            {
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName);
            }
            // One variable is reused for the three optional writes; each block builds it fresh
            // before use.
            TextValue textValues;
            if (horizontalIndexArrayValues != null)
            {
                textValues =
                    new TextValue(horizontalIndexArrayValues.Select((T1 arrayValue) => GetTextValue(arrayValue)).ToArray());

                lookupTableParameter.IndexArrays[1].WriteValues(horizontalIndexArrayIndex,
                    textValues.Elements, null, null);
            }

            if (verticalIndexArrayValues != null)
            {
                textValues =
                    new TextValue(verticalIndexArrayValues.Select((T2 arrayValue) => GetTextValue(arrayValue)).ToArray());
                lookupTableParameter.IndexArrays[0].WriteValues(verticalIndexArrayIndex,
                    textValues.Elements, null, null);
            }

            if (outputArrayValues != null)
            {
                textValues =
                    new TextValue(outputArrayValues.Select((T3 arrayValue) => GetTextValue(arrayValue)).ToArray());
                // The output array is written last, after both index arrays, and only if values
                // were given.
                lookupTableParameter.OutputArray.WriteValues(outputArrayIndex, textValues.Elements, null, null);
            }
        }

        /// <summary>
        /// The table parameter is wrapped in a LookupTableValue for the caller.
        /// </summary>
        public LookupTableValue GetLookupTableValue(string settingName)
        {
            return new LookupTableValue(GetLookupTableParameter(settingName));
        }
        /// <summary>
        /// Requires a descriptor of the concrete LogicManagerDescriptor type; any other result from
        /// the table is treated as not found.
        /// </summary>
        public void SetLogicManagerValue(string settingName, string inputSelector1, string inputSelector2,
            string inputSelector3, string unaryOperator1, string unaryOperator2, string unaryOperator3,
            string binaryOperator1, string binaryOperator2, uint delayOn = 0, uint delayOff = 0)
        {
            ParameterName name = new ParameterName(settingName);
            if (!(_sidDocument.LogicManagerDescriptors[name] is LogicManagerDescriptor descriptor))
            {
                throw new Exception("Logic Manager descriptor not found: " + settingName);
            }

            ILogicManagerParameter logicManagerParam = _settingsFile.GetLogicManagerParameter(descriptor.Name);
            if (logicManagerParam == null)
            {
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName);
            }


            // The DataAccess constructor takes the operators interleaved as unary1, binary1,
            // unary2, binary2, unary3, unlike this method's parameter order, so this mapping must
            // stay in step with it.
            DataAccess.LogicManagerValue logicManagerValue = new DataAccess.LogicManagerValue(delayOn,
                delayOff,
                ParseEnum<DataAccess.LogicManagerValue.UnaryOperator>(unaryOperator1),
                ParseEnum<DataAccess.LogicManagerValue.BinaryOperator>(binaryOperator1),
                ParseEnum<DataAccess.LogicManagerValue.UnaryOperator>(unaryOperator2),
                ParseEnum<DataAccess.LogicManagerValue.BinaryOperator>(binaryOperator2),
                ParseEnum<DataAccess.LogicManagerValue.UnaryOperator>(unaryOperator3),
                inputSelector1,
                inputSelector2,
                inputSelector3,
                descriptor);

            // The new value replaces the whole logic-manager value, including both delays, which
            // default to 0 when omitted.
            logicManagerParam.WriteValue(logicManagerValue, null, null);
        }

        /// <summary>
        /// Returns the unqualified LogicManagerValue, which is a different type from
        /// DataAccess.LogicManagerValue and carries every field as text except the delays.
        /// </summary>
        public LogicManagerValue GetLogicManagerValue(string settingName)
        {

            ParameterName parameterName = new ParameterName(settingName);
            if (!(_sidDocument.LogicManagerDescriptors[parameterName] is LogicManagerDescriptor descriptor))
            {
                throw new Exception("Logic Manager descriptor not found: " + settingName);
            }

            ILogicManagerParameter setting = _settingsFile.GetLogicManagerParameter(descriptor.Name);
            if (setting == null)
            {
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName);
            }

            // A missing value or a value of another type throws rather than returning defaults.
            if (!(setting.Value is DataAccess.LogicManagerValue settingValue))
            {
                throw new Exception("LogicManagerValue not set for: " + descriptor.Name?.ToString());
            }

            // Selectors and operators come back through ToString, so operator names are the enum
            // member names as declared, whatever case was used when they were set.
            return new LogicManagerValue(
                settingValue.InputSelector1.ToString(),
                settingValue.InputSelector2.ToString(),
                settingValue.InputSelector3.ToString(),
                settingValue.UnaryOperator1.ToString(),
                settingValue.UnaryOperator2.ToString(),
                settingValue.UnaryOperator3.ToString(),
                settingValue.BinaryOperator1.ToString(),
                settingValue.BinaryOperator2.ToString(),
                settingValue.DelayOn,
                settingValue.DelayOff);
        }



        /// <summary>
        /// Parsing ignores case, and Enum.Parse also accepts numeric text; a name it cannot match
        /// throws ArgumentException.
        /// </summary>
        private static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Parameters that are not basic, array or lookup-table parameters match none of the checks
        /// and add no pair.
        /// </summary>
        private void AddSettings(ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            foreach (IParameter parameter in _settingsFile)
            {
                if (parameter is IBasicParameter)
                {
                    // Basic parameters are checked first, so a parameter that is a basic parameter
                    // is never handled as an array.
                    AddBasicParameter((IBasicParameter)parameter, addressValuePairs, isLittleEndian);
                }
                else if (parameter is IArrayParameter)
                {
                    AddArrayParameter((IArrayParameter)parameter, addressValuePairs, isLittleEndian);
                }
                else if (parameter is LookupTableParameter)
                {
                    AddLookupTableParameter((LookupTableParameter)parameter, addressValuePairs, isLittleEndian);
                }
            }
        }

        /// <summary>
        /// Derived parameters are skipped without a trace, while parameters with no address are
        /// skipped with a trace message.
        /// </summary>
        private void AddBasicParameter(IBasicParameter parameter, ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            if (parameter.Descriptor.IsDerived)
            {
                return;
            }

            if (!parameter.Descriptor.Address.HasValue)
            {
                System.Diagnostics.Trace.WriteLine("No address for " + parameter.Name?.ToString() + " in SID.", "Settings.GetMergeEnumerator Error");
                return;
            }

            // A new stream per parameter keeps each pair's bytes separate, so each Value holds one
            // parameter's encoding.
            MemoryDataStream dataStream = new MemoryDataStream(isLittleEndian, true);
            parameter.Descriptor.DataTypeDescriptor.WriteValueToStream(parameter.TextValue, dataStream);
            addressValuePairs.Add(new AddressValuePair(parameter.Descriptor.Address.Value, dataStream.EncodedData));
        }

        /// <summary>
        /// Only arrays whose descriptor is marked as a setting are merged; the table's other arrays
        /// add no pairs.
        /// </summary>
        private void AddLookupTableParameter(LookupTableParameter lookupTableParam, ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            IEnumerable<IArrayParameter> arraysList = lookupTableParam.Value.Arrays;
            foreach (IArrayParameter array in arraysList)
            {
                if (array.Descriptor.IsSetting)
                {
                    AddArrayParameter(array, addressValuePairs, isLittleEndian);
                }
            }
        }

        /// <summary>
        /// Produces one pair per array at the array's base address, with all elements encoded one
        /// after another; if each element encodes to 2 bytes, a 4-element array gives one 8-byte
        /// value.
        /// </summary>
        private void AddArrayParameter(IArrayParameter arrayParam, ICollection<AddressValuePair> addressValuePairs,
            bool isLittleEndian)
        {
            if (!arrayParam.Descriptor.Address.HasValue)
            {
                System.Diagnostics.Trace.WriteLine("No address for " + arrayParam.Name?.ToString() + " in SID.", "Settings.GetMergeEnumerator Error");
                return;
            }

            MemoryDataStream dataStream = new MemoryDataStream(isLittleEndian, true);
            IArrayDescriptor arrayDescriptor = (IArrayDescriptor)arrayParam.Descriptor.DataTypeDescriptor;
            Array.ForEach(arrayParam.TextValue.Elements, (TextValue value) =>
            {
                // Each element is converted from user form to device form before encoding, unlike
                // the basic path, which hands its text to WriteValueToStream as it is.
                TextValue deviceValue = arrayDescriptor.UserToDevice(value);
                arrayDescriptor.WriteValueToStream(deviceValue, dataStream);
            });
            addressValuePairs.Add(new AddressValuePair(arrayParam.Descriptor.Address.Value, dataStream.EncodedData));
        }

        /// <summary>
        /// The first table that holds the name wins, so a name found in the parameter table is
        /// never looked up in the other three.
        /// </summary>
        private IParameterDescriptor GetParameterDescriptor(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            if (_sidDocument.ParameterDescriptors[name] is IParameterDescriptor setting)
            {
                return setting;
            }
            if (_sidDocument.LookupTableDescriptors[name] is IParameterDescriptor lookupTable)
            {
                return lookupTable;
            }

            if (_sidDocument.ArrayDescriptors[name] is IParameterDescriptor array)
            {
                return array;
            }

            if (_sidDocument.LogicManagerDescriptors[name] is IParameterDescriptor logicManager)
            {
                return logicManager;
            }
            // Reached only when no table returns a descriptor; SettingExists catches this and
            // returns false.
            throw new Exception("Setting descriptor not found: " + settingName);
        }
    }
}
