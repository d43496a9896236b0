/*
 * Holds settings parameters in five dictionaries, one per kind (basic, array, lookup table, logic
 * manager, structure), all keyed by ParameterName, and reads them back as value records. The
 * AddSetting overloads first look up an existing parameter under the descriptor's name and only
 * otherwise build one through ParameterBuilder, passing the store itself or the shared write
 * scheduler, so repeated adds return the stored instance. The Get*Values methods walk the
 * requested names in order and emit one record per name: a recorded error message takes
 * precedence, then a "not available" message for a missing or unvalued parameter, and otherwise
 * the text value converted to primitives by the parameter's data type descriptor. Lookup by name
 * works across the stores through GetIParameter, while Parameter, GetArrayParameter,
 * GetTableParameter and GetLogicManagerParameter each read a single store.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Automation
{
    /// <summary>
    /// The value store class.
    /// </summary>
    internal class ValueStore : ISettingsFile
    {
        /// <summary>
        /// Get the list of values.
        /// </summary>
        /// <param name="parameterNames">The parameter names.</param>
        /// <param name="errorMsgs">The table of errors.</param>
        /// <returns>The set of values.</returns>
        internal ICollection<Value> GetValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // Entries follow the order of parameterNames, one per name, so callers can pair
            // results with names by position; a name given twice yields two entries.
            List<Value> values = new List<Value>();
            foreach (string name in parameterNames)
            {
                Value v = null;
                IBasicParameter p = null;
                // The dictionary is keyed by ParameterName built from the raw string, whereas
                // errorMsgs is looked up with the string exactly as passed in.
                ParameterName paramName = new ParameterName(name);
                if (_basicParameters.ContainsKey(paramName))
                {
                    p = _basicParameters[paramName];
                }

                // A recorded error wins even when the parameter exists and holds a value; such a
                // record carries DateTime.Now and a null value.
                if (errorMsgs.ContainsKey(name))
                {
                    v = new Value(DateTime.Now, errorMsgs[name], null);
                }
                else if (p == null || !p.IsValued)
                {
                    // A name absent from the store and a stored but unvalued parameter give the
                    // same record, for example "Value for X not available." for the name X.
                    v = new Value(DateTime.Now, "Value for " + name + " not available.", null);
                }
                else
                {
                    // The parameter's data type descriptor must be an IBasicDataTypeDescriptor;
                    // any other kind makes this cast throw InvalidCastException, which ends the
                    // whole call with no records returned.
                    var value = ((IBasicDataTypeDescriptor)p.Descriptor.DataTypeDescriptor).ConvertToPrimitive(p.TextValue);
                    // A successful record keeps the parameter's own update time rather than the
                    // current time, and the empty message marks success.
                    v = new Value(p.ValueUpdatedTime, string.Empty, value);
                }

                values.Add(v);
            }

            // The array returned has a fixed size, so calling Add on the resulting ICollection
            // throws NotSupportedException.
            return values.ToArray();
        }
        /// <summary>
        /// Follows the same order of checks as GetValues, but reads the array store and converts
        /// through a compound data type descriptor, giving one primitive per element of the array's
        /// text value.
        /// </summary>
        internal ICollection<ArrayValue> GetArrayValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            List<ArrayValue> values = new List<ArrayValue>();
            foreach (string name in parameterNames)
            {
                ArrayValue v = null;
                IArrayParameter p = null;
                ParameterName paramName = new ParameterName(name);
                if (_arrayParameters.ContainsKey(paramName))
                {
                    p = _arrayParameters[paramName];
                }

                if (errorMsgs.ContainsKey(name))
                {
                    v = new ArrayValue(DateTime.Now, errorMsgs[name], null);
                }
                else if (p == null || !p.IsValued)
                {
                    v = new ArrayValue(DateTime.Now, "Value for " + name + " not available.", null);
                }
                else
                {
                    // The cast requires a compound data type descriptor; a basic one would throw
                    // here and abort the call.
                    var value = ((ICompoundDataTypeDescriptor)p.Descriptor.DataTypeDescriptor).ConvertToPrimitive(p.TextValue);
                    v = new ArrayValue(p.ValueUpdatedTime, string.Empty, value);
                }

                values.Add(v);
            }

            return values.ToArray();
        }

        /// <summary>
        /// For lookup tables the value is split into converted index arrays and a converted output
        /// array; error and unavailable records set both to null.
        /// </summary>
        internal ICollection<LookupTableValue> GetLookupTableValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            List<LookupTableValue> values = new List<LookupTableValue>();
            foreach (string name in parameterNames)
            {
                LookupTableValue v = null;
                LookupTableParameter p = null;
                ParameterName paramName = new ParameterName(name);
                if (_lookupTableParameters.ContainsKey(paramName))
                {
                    p = _lookupTableParameters[paramName];
                }

                if (errorMsgs.ContainsKey(name))
                {
                    v = new LookupTableValue(DateTime.Now, errorMsgs[name], null, null);
                }
                else if (p == null || !p.IsValued)
                {
                    v = new LookupTableValue(DateTime.Now, "Value for " + name + " not available.", null, null);
                }
                else
                {
                    // One slot per index array that the parameter holds, filled in descriptor
                    // order below.
                    var indexArrayValues = new IConvertible[p.IndexArrays.Length][];
                    var outputArrayValues = new IConvertible[p.OutputArray.Size];

                    int pos = 0;

                    // pos pairs the n-th index array descriptor with the n-th index array, so both
                    // lists must be in the same order and the descriptors must not outnumber the
                    // arrays, or indexing throws IndexOutOfRangeException.
                    foreach (ParameterDescriptor ip in p.Descriptor.IndexArrayDescriptors)
                    {
                        indexArrayValues[pos] = ((ICompoundDataTypeDescriptor)ip.DataTypeDescriptor).ConvertToPrimitive(p.IndexArrays[pos].TextValue);
                        pos++;
                    }

                    // The output array is converted through its own descriptor's compound data
                    // type, independently of the index arrays.
                    outputArrayValues = ((ICompoundDataTypeDescriptor)p.Descriptor.OutputArrayDescriptor.DataTypeDescriptor).ConvertToPrimitive(p.OutputArray.TextValue);

                    // Unlike the basic and array records, this timestamp is the current time
                    // rather than p.ValueUpdatedTime.
                    v = new LookupTableValue(DateTime.Now, string.Empty, indexArrayValues, outputArrayValues);
                }

                values.Add(v);
            }

            return values.ToArray();
        }

        /// <summary>
        /// Logic manager records carry each selector and operator as text and the two delays as
        /// numbers.
        /// </summary>
        internal ICollection<LogicManagerValue> GetLogicManagerValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            List<LogicManagerValue> values = new List<LogicManagerValue>();
            foreach (string name in parameterNames)
            {
                LogicManagerValue v = null;
                LogicManagerParameter p = null;
                ParameterName paramName = new ParameterName(name);
                if (_logicManagerParameters.ContainsKey(paramName))
                {
                    p = _logicManagerParameters[paramName];
                }

                if (errorMsgs.ContainsKey(name))
                {
                    // Error records and unavailable records fill every text field with an empty
                    // string and both delays with zero, so only the message distinguishes them.
                    v = new LogicManagerValue(DateTime.Now, errorMsgs[name], string.Empty, string.Empty, string.Empty,
                                              string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                              0, 0);
                }
                else if (p == null || !p.IsValued)
                {
                    v = new LogicManagerValue(DateTime.Now, "Value for " + name + " not available.", string.Empty, string.Empty,
                                              string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                              string.Empty, 0, 0);
                }
                else
                {
                    // The parameter's Value must be a DataAccess.LogicManagerValue; the as cast
                    // yields null otherwise, and the exception then ends the call without records
                    // for the remaining names.
                    DataAccess.LogicManagerValue setting = p.Value as DataAccess.LogicManagerValue;
                    if (setting == null)
                    {
                        throw new Exception("LogicManagerValue not set for: " + p.Descriptor.Name);
                    }
                    // Selectors and operators are turned to text with ToString; the AddSetting
                    // overload taking an Automation LogicManagerValue parses the operator names
                    // back case-insensitively with ParseEnum.
                    v = new LogicManagerValue(DateTime.Now, string.Empty, 
                            setting.InputSelector1.ToString(),
                            setting.InputSelector2.ToString(),
                            setting.InputSelector3.ToString(),
                            setting.UnaryOperator1.ToString(),
                            setting.UnaryOperator2.ToString(),
                            setting.UnaryOperator3.ToString(),
                            setting.BinaryOperator1.ToString(),
                            setting.BinaryOperator2.ToString(),
                            setting.DelayOn,
                            setting.DelayOff);
                }

                values.Add(v);
            }

            return values.ToArray();
        }

        #region ISettingsDocument Members
        /// <summary>
        /// Returns the stored parameter unchanged when the name already exists, ignoring value.
        /// Otherwise the builder's result is stamped with the current time and stored only when
        /// non-null; a null result is still returned to the caller.
        /// </summary>
        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor, DataAccess.LogicManagerValue value)
        {
            LogicManagerParameter p;
            if (_logicManagerParameters.ContainsKey(descriptor.Name))
            {
                p = _logicManagerParameters[descriptor.Name];
            }
            else
            {
                p = ParameterBuilder.CreateLogicManagerParameter(descriptor, value, _parameterWriteScheduler);
                if (p != null)
                {
                    p.ValueUpdatedTime = DateTime.Now;
                    _logicManagerParameters.Add(p.Name, p);
                }
            }
            return p;
        }

        /// <summary>
        /// Converts an Automation LogicManagerValue into the DataAccess form, then follows the same
        /// find-or-create rule as the other logic manager overloads.
        /// </summary>
        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor, LogicManagerValue logicManagerValue)
        {
            LogicManagerParameter p;
            if (_logicManagerParameters.ContainsKey(descriptor.Name))
            {
                p = _logicManagerParameters[descriptor.Name];
            }
            else
            {
                // The constructor takes the delays first, then unary 1, binary 1, unary 2, binary
                // 2, unary 3, then the three input selectors and the descriptor. An operator text
                // that names no enum member makes Enum.Parse throw ArgumentException before
                // anything is stored.
                DataAccess.LogicManagerValue v = new DataAccess.LogicManagerValue(logicManagerValue.DelayOn,
                                                           logicManagerValue.DelayOff,
                                                           ParseEnum<DataAccess.LogicManagerValue.UnaryOperator>(logicManagerValue.UnaryOperator1),
                                                           ParseEnum<DataAccess.LogicManagerValue.BinaryOperator>(logicManagerValue.BinaryOperator1),
                                                           ParseEnum<DataAccess.LogicManagerValue.UnaryOperator>(logicManagerValue.UnaryOperator2),
                                                           ParseEnum<DataAccess.LogicManagerValue.BinaryOperator>(logicManagerValue.BinaryOperator2),
                                                           ParseEnum<DataAccess.LogicManagerValue.UnaryOperator>(logicManagerValue.UnaryOperator3),
                                                           logicManagerValue.InputSelector1,
                                                           logicManagerValue.InputSelector2,
                                                           logicManagerValue.InputSelector3,
                                                           descriptor);
                p = ParameterBuilder.CreateLogicManagerParameter(descriptor, v, _parameterWriteScheduler);
                if (p != null)
                {
                    p.ValueUpdatedTime = DateTime.Now;
                    _logicManagerParameters.Add(p.Name, p);
                }
            }
            return p;
        }

        private T ParseEnum<T>(string value)
        {
            // ignoreCase is true, so a text that differs from a member name only in letter case
            // still parses; a null text throws ArgumentNullException.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor)
        {
            LogicManagerParameter p;
            if (_logicManagerParameters.ContainsKey(descriptor.Name))
            {
                p = _logicManagerParameters[descriptor.Name];
            }
            else
            {
                // Created from the descriptor alone, with no initial value supplied.
                p = ParameterBuilder.CreateLogicManagerParameter(descriptor, _parameterWriteScheduler);
                if (p != null)
                {
                    p.ValueUpdatedTime = DateTime.Now;
                    _logicManagerParameters.Add(p.Name, p);
                }
            }
            return p;
        }
        /// <summary>
        /// Looks up by the derived descriptor's name but builds from its setting form. A bit field
        /// needs its base parameter already in the basic store, so the base must be added before
        /// any bit field built on it.
        /// </summary>
        public IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor)
        {
            IParameter p;
            if (_basicParameters.ContainsKey(derivedDescriptor.Name))
            {
                p = _basicParameters[derivedDescriptor.Name];
            }
            else
            {
                ParameterDescriptor baseDesc = derivedDescriptor.IsSetting ? derivedDescriptor : derivedDescriptor.ToSettingDescriptor;
                if (baseDesc.IsBitField)
                {
                    // The indexer throws KeyNotFoundException when the base parameter named by
                    // BitFieldBaseParameterName has not been added yet, and the cast requires that
                    // base to be numeric.
                    p = ParameterBuilder.CreateBitFieldParameter(baseDesc, (INumericParameter)_basicParameters[baseDesc.BitFieldBaseParameterName]);
                }
                else if (baseDesc.IsComputed)
                {
                    // A computed setting is built with no initial text value, with this store as
                    // its document.
                    p = ParameterBuilder.CreateSettingParameter(baseDesc, this, null);
                }
                else
                {
                    // Any other descriptor becomes a field of a structure parameter looked up
                    // through this store.
                    p = ParameterBuilder.CreateStructureFieldParameter(baseDesc, this);
                }
                // The builder's result is stored without a null check or a timestamp, and it must
                // be an IBasicParameter for this cast to succeed.
                _basicParameters.Add(p.Name, (IBasicParameter)p);
            }
            return p;
        }
        /// <summary>
        /// Delegates with a null text value, so the builder creates the setting without an initial
        /// value.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, ISidDocument sidDocument)
        {
            return AddSetting(descriptor, null, sidDocument);
        }

        /// <summary>
        /// Searches the basic store, then the array store. A new parameter is filed by its runtime
        /// type; a result that is neither basic nor array is returned but not kept, so it is built
        /// again on the next call.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument)
        {
            IParameter p;
            if (_basicParameters.ContainsKey(descriptor.Name))
            {
                p = _basicParameters[descriptor.Name];
            }
            else if (_arrayParameters.ContainsKey(descriptor.Name))
            {
                p = _arrayParameters[descriptor.Name];
            }
            else
            {
                // A descriptor that is not already a setting is converted with ToSettingDescriptor
                // before building, and the store passes itself as the document.
                p = ParameterBuilder.CreateSettingParameter(descriptor.IsSetting ? descriptor : descriptor.ToSettingDescriptor, this, value);
                if (p != null)
                {
                    ((IUpdateValue)p).ValueUpdatedTime = DateTime.Now;
                    if (p is IBasicParameter)
                    {
                        _basicParameters.Add(p.Name, (IBasicParameter)p);
                    }
                    else if (p is IArrayParameter)
                    {
                        _arrayParameters.Add(p.Name, (IArrayParameter)p);
                    }
                }
            }
            return p;
        }
        /// <summary>
        /// Delegates with no output or index values, so the table is created without initial
        /// values.
        /// </summary>
        public IParameter AddSetting(LookupTableDescriptor descriptor)
        {
            return AddSetting(descriptor, null, null);
        }
        /// <summary>
        /// Find-or-create by table name, stamping and storing only a non-null result.
        /// </summary>
        public IParameter AddSetting(LookupTableDescriptor tableDescriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            LookupTableParameter p;
            if (_lookupTableParameters.ContainsKey(tableDescriptor.Name))
            {
                p = _lookupTableParameters[tableDescriptor.Name];
            }
            else
            {
                p = CreateLookupTableParameter(tableDescriptor, outputValue, indexValues);
                if (p != null)
                {
                    p.ValueUpdatedTime = DateTime.Now;
                    _lookupTableParameters.Add(p.Name, p);
                }
            }
            return p;
        }
        private LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor tableDescriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            // Initial values are used only when both the output value and the index values are
            // given; if either is null the table is built from the descriptor alone.
            if ((outputValue == null) || (indexValues == null))
            {
                return ParameterBuilder.CreateLookupTableParameter(tableDescriptor, this);
            }
            else
            {
                return ParameterBuilder.CreateLookupTableParameter(tableDescriptor, this, outputValue, indexValues);
            }
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument)
        {
            throw new NotImplementedException();
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument, TextValue value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adding is idempotent by name, as for logic managers; the structure's fields are built on
        /// it by AddDerivedSettingWithExistingBaseParameter.
        /// </summary>
        public IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value)
        {
            // TryGetValue does the existence check and the fetch in a single lookup.
            if (!_structureParameters.TryGetValue(descriptor.Name, out var p))
            {
                // The new structure keeps its value in a cache built from the descriptor and the
                // given value, and writes through the shared scheduler.
                p = new StructureParameter(new StructureParameterValueCache(descriptor, value), descriptor, _parameterWriteScheduler);
                p.ValueUpdatedTime = DateTime.Now;
                _structureParameters.Add(p.Name, p);
            }
            return p;
        }

        /// <summary>
        /// Dictionary.Remove returns false for an absent key without throwing, so the name may be
        /// held by any or none of these stores.
        /// </summary>
        public void RemoveSetting(ParameterName name)
        {
            _basicParameters.Remove(name);
            _arrayParameters.Remove(name);
            _lookupTableParameters.Remove(name);
            _logicManagerParameters.Remove(name);
        }

        /// <summary>
        /// The stored setting of that name, looked up in the basic, array, lookup table, logic
        /// manager and structure stores in turn; null when none holds it.
        /// </summary>
        public IParameter GetIParameter(ParameterName paramName)
        {
            // The casts give every operand of ?? the common type IParameter; the first store
            // holding the name decides the result.
            return (IParameter)(_basicParameters.TryGetValue(paramName, out var basic) ? basic : null)
                ?? (_arrayParameters.TryGetValue(paramName, out var array) ? array : null)
                ?? (_lookupTableParameters.TryGetValue(paramName, out var table) ? (IParameter)table : null)
                ?? (_logicManagerParameters.TryGetValue(paramName, out var logicManager) ? (IParameter)logicManager : null)
                ?? (_structureParameters.TryGetValue(paramName, out var structure) ? structure : null);
        }

        public void AssociateWith(ISidDocument sidDocument)
        {
            throw new NotImplementedException();
        }

        public string SidSpecification
        {
            get { throw new NotImplementedException(); }
        }

        public ApplicationIdentifier SidIdentifier
        {
            get { throw new NotImplementedException(); }
        }

        public string ApplicationDescription
        {
            get { throw new NotImplementedException(); }
        }

        public bool StrictSpecificationCompatibility
        {
            get { throw new NotImplementedException(); }
        }

        public PartialSettingsAllowed PartialSettingsCreationAllowed
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsPartial
        {
            get { throw new NotImplementedException(); }
        }

        public string Notes
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region ISearchableParameterDocument Members
        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
        {
            throw new NotImplementedException();
        }
        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            throw new NotImplementedException();
        }
        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            throw new NotImplementedException();
        }
        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            throw new NotImplementedException();
        }
        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            throw new NotImplementedException();
        }
        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            throw new NotImplementedException();
        }
        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IParameterDocument Members
        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown name, unlike GetArrayParameter
        /// and GetTableParameter, which return null.
        /// </summary>
        public IBasicParameter Parameter(ParameterName paramName)
        {
            return _basicParameters[paramName];
        }
        public IBasicParameter Parameter(ParameterDescriptor paramDesc)
        {
            // Finds or creates the setting with no SID document, then rereads it from the basic
            // store by the returned name; a descriptor that yields an array parameter makes that
            // reread throw KeyNotFoundException.
            IParameter newParameter = AddSetting((ParameterDescriptor)paramDesc, null);
            return Parameter(newParameter.Name);
        }
       
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            throw new NotImplementedException();
        }

        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            throw new NotImplementedException();
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            throw new NotImplementedException();
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null rather than throwing when no table of that name is stored.
        /// </summary>
        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            if (_lookupTableParameters.ContainsKey(tableName))
            {
                return _lookupTableParameters[tableName];
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than throwing when no array of that name is stored.
        /// </summary>
        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            if (_arrayParameters.ContainsKey(arrayName))
            {
                return _arrayParameters[arrayName];
            }

            return null;
        }

        public bool HasChanged
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region ISettingsFile Members
        /// <summary>
        /// Reports that this store does not support locking IO.
        /// </summary>
        public bool SupportsLockIO
        {
            get { return false; }
        }

        /// <summary>
        /// Reports that this store does not support saving values.
        /// </summary>
        public bool SupportsSaveValues
        {
            get { return false; }
        }

        public void LockIO(Action<SessionRequestResult> lockIOCompleted, Action<string> lockIOFailed, 
            Action<string, string, Action> promptToEnableLockIO, 
            Action<string, Action> confirmLockIO,
            Action<string> lockIODisabled)
        {
            throw new NotImplementedException();
        }

        public void Save(Action saveFinished, Action<string> saveFailed)
        {
            throw new NotImplementedException();
        }

        public void SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed, 
            Action<string, string, Action> promptToEnableSaveValues, 
            Action<string, Action> confirmSaveValues,
            Action<string> saveValuesDisabled)
        {
            throw new NotImplementedException();
        }

        public void CancelSave()
        {
            throw new NotImplementedException();
        }

        public ISidDocument SidDocument
        {
            get { throw new NotImplementedException(); }
        }

        public ISession Session
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IParameterDocument Members
        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns null rather than throwing when no logic manager of that name is stored.
        /// </summary>
        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            if (_logicManagerParameters.ContainsKey(name))
            {
                return _logicManagerParameters[name];
            }
            return null;
        }

        StructureParameter IParameterDocument.GetStructureParameter(ParameterName name)
        {
            // Implemented explicitly, so it is reachable only through an IParameterDocument
            // reference; an absent name gives null.
            return _structureParameters.TryGetValue(name, out var structure) ? structure : null;
        }

        public event DataAccess.ChangeStatusEventHandler Changed;

        #endregion

        #region ILockable Members

        public IDeviceSettings GetSettingsForRead()
        {
            throw new NotImplementedException();
        }

        public IDeviceSettings GetSettingsForWrite()
        {
            throw new NotImplementedException();
        }

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsAssociatedWithDevice(DataAccess.DeviceName deviceName)
        {
            throw new NotImplementedException();
        }

        #endregion
        
        #region ISearchable Members

        public string[] SearchValue(System.Text.RegularExpressions.Regex regex, ParameterName parameterName)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region ISettingsDocumentProvider Members

        /// <summary>
        /// Gets the parameter writer.
        /// </summary>
        /// <param name="targetParameterDocument">The target parameter document.</param>
        /// <param name="writeFinished">The write finished.</param>
        /// <param name="writeFailed">The write failed.</param>
        /// <returns>The parameter writer.</returns>
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, 
            Action<string> writeFailed)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion

        #region IParameterDocument Members


        /// <summary>
        /// Exposes the single scheduler shared by the parameters this store creates.
        /// </summary>
        public ParameterWriteScheduler ParameterWriteScheduler
        {
            get { return _parameterWriteScheduler; }
        }

        #endregion

        #region ISettingsFile Members


        public string LockIOConfirmationMessage
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region private locals

        /// <summary>
        /// Basic parameters, including those added through
        /// AddDerivedSettingWithExistingBaseParameter; GetValues and Parameter read from here.
        /// </summary>
        private Dictionary<ParameterName, IBasicParameter> _basicParameters = new Dictionary<ParameterName, IBasicParameter>();
        /// <summary>
        /// Array parameters; AddSetting searches here after the basic store, so one name does not
        /// end up in both.
        /// </summary>
        private Dictionary<ParameterName, IArrayParameter> _arrayParameters = new Dictionary<ParameterName, IArrayParameter>();
        /// <summary>
        /// Lookup table parameters, read by GetLookupTableValues and GetTableParameter.
        /// </summary>
        private Dictionary<ParameterName, LookupTableParameter> _lookupTableParameters = new Dictionary<ParameterName, LookupTableParameter>();
        /// <summary>
        /// Logic manager parameters, filled by the three logic manager AddSetting overloads.
        /// </summary>
        private Dictionary<ParameterName, LogicManagerParameter> _logicManagerParameters = new Dictionary<ParameterName, LogicManagerParameter>();
        /// <summary>
        /// Structure parameters, filled by the AddSetting overload that takes a
        /// StructureParameterDescriptor and a TextValue, and read by GetIParameter and
        /// GetStructureParameter.
        /// </summary>
        private Dictionary<ParameterName, StructureParameter> _structureParameters = new Dictionary<ParameterName, StructureParameter>();
        /// <summary>
        /// Shared by every logic manager and structure parameter this store creates.
        /// </summary>
        private ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        #endregion
    }
}
