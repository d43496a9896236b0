/*
 * Builds one device function from a Function element of a SID file, lets it be edited in a
 * property grid, checks it, and writes it back out as XML. The XML constructor reads the Name,
 * InvokeValue and ConfirmationMessage attributes and the InvokeDataItem, ParameterDataItem and
 * ErrorMessage children. It then resolves every data item against a dictionary that callers share
 * across functions, so functions naming the same parameter hold the same SpecItemDescriptor
 * instance. Parse wraps that constructor and drops a function whose definition is incomplete, and
 * Write emits the same attributes and children that the constructor reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Editors;
using Obtanix.SidBuilder.SidWriter;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing.Design;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    [TypeConverter(typeof(FunctionDescriptorConverter))]
    internal class FunctionDescriptor : IFunctionDescriptor
    {
        /// <summary>
        /// Builds a descriptor and stores it under its name. A FormatException from the
        /// constructor, raised for missing parts or unparsable numbers, is only traced, so the
        /// function is left out of functionDescriptors and parsing carries on with the next node.
        /// Other exception types are not caught here.
        /// </summary>
        public static void Parse(int schemaVersion, XmlNode functionNode, IDictionary functionDescriptors, Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors)
        {
            try
            {
                FunctionDescriptor functionDescriptor = new FunctionDescriptor(schemaVersion, functionNode, functionParameterDescriptors);
                // The key is the ParameterName object, and the dictionary's own Add decides what
                // happens when a name repeats.
                functionDescriptors.Add(functionDescriptor.Name, functionDescriptor);
            }
            catch (FormatException exception)
            {
                Trace.WriteLine("FormatException in FunctionDescriptor: " + exception.Message);
            }
        }

        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;
        /// <summary>
        /// Zero doubles as "not set". The XML constructor and the setter both reject it, while the
        /// four-argument constructor stores whatever it is given.
        /// </summary>
        private uint _invokeValue;
        /// <summary>
        /// Starts empty so Validate and Write can iterate it even when no ParameterDataItem was
        /// read.
        /// </summary>
        private ICollection<SpecItemDescriptor> _parameterDescriptors = new List<SpecItemDescriptor>();
        /// <summary>
        /// Maps an error code, read from an ErrorMessage's Value attribute, to the text shown for
        /// it.
        /// </summary>
        private Dictionary<int, string> _errorMessages = new Dictionary<int, string>();
        /// <summary>
        /// Null means no confirmation prompt. Write also omits the attribute when the text is only
        /// whitespace.
        /// </summary>
        private string _confirmationMessage;

        public FunctionDescriptor(int schemaVersion, XmlNode functionNode, Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors)
        {
            // Scratch maps filled by DataItemParser. Only their values are used afterwards, and
            // each is swapped for the shared instance.
            IDictionary invokeDataItem = new Hashtable();
            IDictionary parameterDataItems = new Hashtable();

            foreach (XmlNode functionAttribute in functionNode.Attributes)
            {
                if (functionAttribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(functionAttribute.Value);
                }
                else if (functionAttribute.Name.Equals("InvokeValue"))
                {
                    // XmlConvert reads culture-independent XML numbers, so "12" parses, but
                    // non-numeric text throws FormatException, which Parse catches before skipping
                    // the function.
                    _invokeValue = XmlConvert.ToUInt32(functionAttribute.Value);
                }
                else if (functionAttribute.Name.Equals("ConfirmationMessage"))
                {
                    _confirmationMessage = functionAttribute.Value;
                }
                else
                {
                    // _name appears in the message only if Name came earlier in the attribute
                    // list; otherwise string.Format prints it as empty.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", functionAttribute.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if (node.Name.Equals("InvokeDataItem"))
                {
                    // Every InvokeDataItem lands in the same scratch map, but only one of its
                    // values is used below.
                    new DataItemParser(schemaVersion, node, null, invokeDataItem, null, null).ParseDataItem();
                }
                else if (node.Name.Equals("ParameterDataItem"))
                {
                    new DataItemParser(schemaVersion, node, null, parameterDataItems, null, null).ParseDataItem();
                }
                else if (node.Name.Equals("ErrorMessage"))
                {
                    // Entries go straight into _errorMessages as they are read, before the
                    // required-attribute check below.
                    ParseErrorMessage(node);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in Function ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }

            // An InvokeValue of 0 counts as missing, so InvokeValue="0" fails here even though it
            // parsed.
            if (_name == null ||
                invokeDataItem.Count < 1 ||
                _invokeValue == 0)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name), "SID Parser");
                // Parse catches this and leaves the function out.
                throw new FormatException(string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name));
            }

            // Takes the first value the Hashtable yields. If the element held several
            // InvokeDataItems, the one chosen follows Hashtable order, not document order.
            IEnumerator enumerator = invokeDataItem.Values.GetEnumerator();
            enumerator.MoveNext();
            SpecItemDescriptor sid = enumerator.Current as SpecItemDescriptor;

            // The first definition wins: a later function naming an existing parameter reuses the
            // stored descriptor, and its own parsed copy is discarded.
            if (!functionParameterDescriptors.ContainsKey(sid.Name))
            {
                functionParameterDescriptors.Add(sid.Name, sid);
            }
            // Assigned through the setter, so the shared descriptor must have an integer data type
            // or ArgumentException is thrown. Its Access also becomes DeviceOnlyWrite for every
            // function that shares it.
            InvokeParameterDescriptor = functionParameterDescriptors[sid.Name];

            foreach (SpecItemDescriptor invokeParameter in parameterDataItems.Values)
            {
                if (!functionParameterDescriptors.ContainsKey(invokeParameter.Name))
                {
                    functionParameterDescriptors.Add(invokeParameter.Name, invokeParameter);
                }
                // Stores the shared instance rather than the one just parsed, so editing this
                // parameter changes it for every function that uses the same name.
                _parameterDescriptors.Add(functionParameterDescriptors[invokeParameter.Name]);
            }
        }

        /// <summary>
        /// Builds a function from values already in memory. The invoke descriptor passes through
        /// the setter checks, where null is allowed. invokeValue is stored without the zero check,
        /// and a non-null parameter collection is kept by reference instead of being copied.
        /// </summary>
        public FunctionDescriptor(string name, SpecItemDescriptor invokeParameterDescriptor, uint invokeValue, ICollection<SpecItemDescriptor> parameterDescriptors)
        {
            _name = new ParameterName(name);
            InvokeParameterDescriptor = invokeParameterDescriptor;
            _invokeValue = invokeValue;

            if (parameterDescriptors != null)
            {
                _parameterDescriptors = parameterDescriptors;
            }
        }

        [Description("The name of the function")]
        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Editor(typeof(FunctionEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter used to invoke the function.")]
        public SpecItemDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
            set 
            {
                // Null clears the invoke parameter without any checks; Validate then reports it as
                // missing.
                if (value != null)
                {
                    if (!(value.DataTypeDescriptor is IntegerDescriptor))
                    {
                        throw new ArgumentException("Value must be an integer type.", "InvokeParameterDescriptor");
                    }

                    // Changes the passed descriptor in place, so the new access shows wherever
                    // that descriptor is shared.
                    value.Access = AccessType.DeviceOnlyWrite;
                }
                _invokeParameterDescriptor = value; 
            }
        }

        [Description("The value the service tool writes to the device to invoke the function.")]
        public uint InvokeValue
        {
            get { return _invokeValue; }
            set
            {
                // Zero is the "not set" marker that the XML constructor's required-value check
                // relies on, so it is refused here too.
                if (value == 0)
                {
                    throw new ArgumentException("Value must be an unsigned integer type and greater than 0.", "InvokeValue");
                }
                _invokeValue = value;
            }
        }

        [Editor(typeof(FunctionParametersEditor), typeof(UITypeEditor))]
        [Description("The parameters used as arguments for the function.")]
        [Browsable(false)]
        public ICollection<SpecItemDescriptor> ParameterDescriptors
        {
            // There is no setter: the collection is changed in place, and the property is hidden
            // from the property grid.
            get { return _parameterDescriptors; }
        }

        [Editor(typeof(FunctionErrorMessagesEditor), typeof(UITypeEditor))]
        [Description("The error messages to be displayed to the user.")]
        public Dictionary<int, string> ErrorMessages
        {
            get { return _errorMessages; }
            set { _errorMessages = value; }
        }

        [Description("A conformation message to be displayed to the user when the function is executed.  The message is displayed with Yes and No as the choices for the user.  If this value is empty, no conformation will be displayed to the user.")]
        public string ConfirmationMessage
        {
            get { return _confirmationMessage; }
            // Blank or whitespace-only input is stored as null, which Write treats as no
            // confirmation.
            set { _confirmationMessage = string.IsNullOrWhiteSpace(value) ? null : value; }
        }

        /// <summary>
        /// Reports problems through messages instead of throwing. A missing invoke parameter is an
        /// error; otherwise the invoke descriptor validates itself, and then each argument
        /// parameter does the same.
        /// </summary>
        public void Validate(IUserMessages messages)
        {
            if (_invokeParameterDescriptor == null)
            {
                messages.AddError("Function: " + _name + " does not have an invoke parameter assigned.");
            }
            else
            {
                _invokeParameterDescriptor.Validate(messages);
            }

            foreach (SpecItemDescriptor parameterDescriptor in _parameterDescriptors)
            {
                // Forces every argument to DeviceOnlyWrite before validating, so an access value
                // changed in an editor is reset here. Because descriptors are shared, this also
                // affects other functions.
                parameterDescriptor.Access = AccessType.DeviceOnlyWrite;
                parameterDescriptor.Validate(messages);
            }
        }

        public bool UsingInvokeParameter(string parameterName)
        {
            if (_invokeParameterDescriptor == null)
            {
                return false;
            }

            // Compares against the display name using ordinal, case-sensitive string equality.
            return _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
        }

        /// <summary>
        /// Writes one element named elementName, with the attributes and children that the XML
        /// constructor reads.
        /// </summary>
        public void Write(System.Xml.XmlTextWriter fileWriter, SidFileWriter sidFileWriter, string elementName)
        {
            fileWriter.WriteStartElement(elementName);
            fileWriter.WriteAttributeString("Name", Name.EscapedName);
            // XmlConvert keeps the number culture-independent, so XmlConvert.ToUInt32 in the
            // constructor can read it back.
            fileWriter.WriteAttributeString("InvokeValue", XmlConvert.ToString(InvokeValue));

            // Repeats the setter's whitespace rule, because the XML constructor stores
            // ConfirmationMessage without normalising it.
            if (!string.IsNullOrWhiteSpace(_confirmationMessage))
            {
                fileWriter.WriteAttributeString("ConfirmationMessage", _confirmationMessage);
            }

            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);

            if (ParameterDescriptors != null && ParameterDescriptors.Count > 0)
            {
                foreach (SpecItemDescriptor specItemDescriptor in ParameterDescriptors)
                {
                    sidFileWriter.WriteDataItem("ParameterDataItem", specItemDescriptor, true);
                }
            }

            // Each entry becomes an ErrorMessage element with Value and Message attributes, the
            // shape ParseErrorMessage reads.
            foreach (KeyValuePair<int, string> errorMessage in ErrorMessages)
            {
                fileWriter.WriteStartElement("ErrorMessage");
                fileWriter.WriteAttributeString("Value", XmlConvert.ToString(errorMessage.Key));
                fileWriter.WriteAttributeString("Message", errorMessage.Value);
                fileWriter.WriteEndElement();
            }

            fileWriter.WriteEndElement();
        }

        /// <summary>
        /// The IFunctionDescriptor form, which writes under the element name Function.
        /// </summary>
        public void Write(System.Xml.XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            Write(fileWriter, sidFileWriter, "Function");
        }

        /// <summary>
        /// Reads one ErrorMessage element into _errorMessages. A missing Message, or a Value that
        /// is missing or 0, is traced and the entry skipped. A non-numeric Value throws
        /// FormatException, which drops the whole function in Parse. A repeated Value makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private void ParseErrorMessage(XmlNode errorMessageNode)
        {
            int value = 0;
            string message = null;
            foreach (XmlNode functionAttribute in errorMessageNode.Attributes)
            {
                if (functionAttribute.Name.Equals("Value"))
                {
                    value = XmlConvert.ToInt32(functionAttribute.Value);
                }
                else if (functionAttribute.Name.Equals("Message"))
                {
                    message = functionAttribute.Value;
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", functionAttribute.Name, _name), "SID Parser");
                }
            }

            // value starts at 0, so Value="0" looks the same as a missing Value and is skipped
            // too.
            if (message == null || value == 0)
            {
                Trace.WriteLine(string.Format("Invalid error message in Function ({0}) in SID file.", _name), "SID Parser");
                return;
            }

            if (_errorMessages == null)
            {
                _errorMessages = new Dictionary<int, string>();
            }

            _errorMessages.Add(value, message);
        }
    }
}
