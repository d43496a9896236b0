/*
 * Describes a momentary function: a Boolean invoke parameter plus the invoke and default value
 * strings and a timeout. A descriptor is built either from a project XML node through Parse and
 * the XML constructor, or from the GUI constructor, and Write emits the same attribute names the
 * XML constructor reads. The InvokeParameterDescriptor setter enforces the Boolean type and
 * switches the parameter's access to DeviceOnlyWrite. On the XML path the invoke parameter comes
 * from a dictionary shared across functions, so functions naming the same parameter end up with
 * one descriptor. Validate reports gaps through IUserMessages instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

using Obtanix.SidBuilder.SidWriter;
using Obtanix.SidBuilder.Editors;

namespace Obtanix.SidBuilder.Specification.Descriptors {
    /// <summary>
    /// MomentaryFunctionDescriptor is used to create a functionality that shows up on the Functions tab of a
    /// controllers HMI.
    /// </summary>

	[TypeConverter(typeof(FunctionDescriptorConverter))]
	internal class MomentaryFunctionDescriptor : IFunctionDescriptor {
        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;
        private string _invokeValue;
        private string _defaultValue;
        /// <summary>
        /// Zero until a TimeoutTime attribute is read or the property is set; the XML path rejects
        /// a value of zero or less.
        /// </summary>
        private float _timeoutTime;

        // static method to parse data from an XMLNode into  MomentaryFunctionDescriptor
        public static void Parse(int schemaVersion, XmlNode functionNode, IDictionary functionDescriptors, Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors) {
            // Only FormatException is caught, so a definition with a missing or malformed
            // attribute or an unreadable TimeoutTime is traced and left out of
            // functionDescriptors. Other exceptions, such as the setter's ArgumentException for a
            // non-Boolean invoke parameter, reach the caller.
            try {
                MomentaryFunctionDescriptor momentaryFunction = new MomentaryFunctionDescriptor(schemaVersion, functionNode, functionParameterDescriptors);
                functionDescriptors.Add(momentaryFunction.Name, momentaryFunction);
            }
            catch (FormatException e) {
                System.Diagnostics.Trace.WriteLine("FormatException in " + typeof(MomentaryFunctionDescriptor).Name + ": " + e.Message);
            }
        }

        public MomentaryFunctionDescriptor( int schemaVersion, XmlNode functionNode, Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors ) {
            // Receives the data items parsed from InvokeDataItem children; only one of them is
            // used below.
            Hashtable invokeParameterHashTable = new Hashtable();
            // Attribute order in the XML does not matter, and an unknown attribute is only traced,
            // not rejected.
            foreach ( XmlNode attributeNode in functionNode.Attributes ) {
                if (attributeNode.Name.Equals("Name")) {
                    _name = new ParameterName(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("DefaultValue")) {
                    _defaultValue = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("InvokeValue")) {
                    _invokeValue = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("TimeoutTime")) {
                    // XmlConvert reads the number independently of culture and throws
                    // FormatException on bad text, which Parse catches.
                    _timeoutTime = XmlConvert.ToSingle(attributeNode.Value);
                }
                else {
                    System.Diagnostics.Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID Project file.", attributeNode.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode childNode in functionNode.ChildNodes) {
                if (childNode.Name.Equals("InvokeDataItem")) {
                    // The parser puts what it reads into invokeParameterHashTable; the other
                    // arguments are passed as null.
                    new DataItemParser( schemaVersion, childNode, null, invokeParameterHashTable, null, null).ParseDataItem();
                }
                else {
                    System.Diagnostics.Trace.WriteLine(string.Format("Unexpected child node ({0}) in Function ({1}) in SID Project file.", childNode.Name, _name), "SID Parser");
                }
            }
            // The definition needs a name, at least one invoke data item, an invoke value, a
            // positive timeout and values that parse as XML Booleans. A missing DefaultValue is
            // allowed because it may be derived below.
            if (_name == null || invokeParameterHashTable.Count < 1 || _invokeValue == null || _timeoutTime <= 0.0f || !IsValid) {
                System.Diagnostics.Trace.WriteLine(string.Format("Missing attribute(s) in Function definition for {0} in SID Project file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in Function definition for {0} in SID Project file.", _name));
            }


            // Takes the first value the Hashtable enumerates; with more than one InvokeDataItem,
            // which one that is follows Hashtable enumeration order, not document order.
            IEnumerator enumerator = invokeParameterHashTable.Values.GetEnumerator();
            enumerator.MoveNext();
            SpecItemDescriptor invokeParameterDescriptor = enumerator.Current as SpecItemDescriptor;

            // The first function naming a parameter registers its descriptor, and later functions
            // with the same name reuse that registered instance.
            if (!functionParameterDescriptors.ContainsKey(invokeParameterDescriptor.Name)) {
                functionParameterDescriptors.Add( invokeParameterDescriptor.Name, invokeParameterDescriptor );
            }

            // Assigning through the property applies the Boolean check and sets the shared
            // descriptor's access to DeviceOnlyWrite.
            InvokeParameterDescriptor = functionParameterDescriptors[invokeParameterDescriptor.Name];


            // A Default Value missing from the XML is derived as the negation of the _invokeValue.
            if (_defaultValue == null && _invokeValue != null && _invokeParameterDescriptor.DataTypeDescriptor is BooleanDescriptor) {
                // For example InvokeValue "1" reads as true, and its negation false is stored as
                // "false"; a DefaultValue given in the XML is kept unchanged.
                _defaultValue = XmlConvert.ToString(!XmlConvert.ToBoolean(_invokeValue));
            }
        }


        // constructor used for GUI generated descriptors
        public MomentaryFunctionDescriptor(string name, SpecItemDescriptor invokeParameterDescriptor, string defaultValue, string invokeValue, float timeoutTime) {
            _name = new ParameterName(name);
            _timeoutTime = timeoutTime;
            InvokeParameterDescriptor = invokeParameterDescriptor;
            _invokeValue = invokeValue;
            _defaultValue = defaultValue;
        }

        #region functional getters and setters
        [Description("The name of the function")]
        public ParameterName Name {
            get { return _name; }
            set { _name = value; }
        }

        [Editor(typeof(FunctionEditor), typeof(UITypeEditor))]
        [Description("The name of the Boolean parameter used to invoke the function.")]
        public SpecItemDescriptor InvokeParameterDescriptor {
            get { return _invokeParameterDescriptor; }

            set {

                // Null is accepted and clears the parameter; Validate reports it later.
                if (value != null) { 
                    if ( ! (value.DataTypeDescriptor is BooleanDescriptor)) {
                        throw new ArgumentException("Value must be a Boolean type.", "InvokeParameterDescriptor");
                    }
                    // Changes the access of the descriptor passed in, which other functions may
                    // share.
                    value.Access = AccessType.DeviceOnlyWrite;
                }
                _invokeParameterDescriptor = value;
            }
        }

        [Description("The value the service tool writes to the device to stop the function.")]
        public string DefaultValue {
            get { return _defaultValue; }
            set {
                try {
                    // Called only to test the text: XmlConvert.ToBoolean accepts 0, 1, true and
                    // false with surrounding whitespace, and the result is discarded.
                    XmlConvert.ToBoolean(value);
                }
                catch (FormatException) {
                    throw new ArgumentException("The values accepted for this parameter are: 0, 1, true, false", "DefaultValue");
                }
                _defaultValue = value;
            }
        }

        [Description("The value the service tool writes to the device to invoke the function.")]
        public string InvokeValue {
            get { return _invokeValue; }
            set {
                try {
                    XmlConvert.ToBoolean(value);
                }
                catch (FormatException) {
                    throw new ArgumentException("The values accepted for this parameter are: 0, 1, true, false", "InvokeValue");
                }
                _invokeValue = value;
            }
        }

        [Description("The time in seconds that the device uses for determining a communication failure.")]
        [DefaultValue(1.0f)]
        public float TimeoutTime {
            get { return _timeoutTime; }
            set {
                if (value <= 0.0f) {
                    throw new ArgumentException("Value must be greater than zero.", "TimeoutTime");
                }
                _timeoutTime = value;
            }
        }
        #endregion

		/// <summary>
		/// Each missing part adds its own error, and the invoke parameter's own checks run only
		/// when one is assigned.
		/// </summary>
		public void Validate(IUserMessages messages) {
            if (_invokeParameterDescriptor == null) {
                messages.AddError("Function: " + _name + " does not have an invoke parameter assigned.");
            }
            else {
                _invokeParameterDescriptor.Validate(messages);
            }

            if (_invokeValue == null) {
                messages.AddError("Function: " + _name + " invoke value cannot be null.");
            }

            if (_defaultValue == null) {
                messages.AddError("Function: " + _name + " default value cannot be null.");
            }


            // Compares the stored strings; a null invoke value never equals a non-null default, so
            // that case is reported only by the check above.
            if (_defaultValue != null && _defaultValue.Equals(_invokeValue)) {
                messages.AddError("Function: " + _name + " invoke value and default value are the same.");
            }
		}

		/// <summary>
		/// Matches on display name with an ordinal, case-sensitive comparison, and returns false
		/// when no invoke parameter is assigned.
		/// </summary>
		public bool UsingInvokeParameter(string parameterName) {
            if (_invokeParameterDescriptor == null) {
                return false;
            }
			return _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
		}

		public void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter) {
			// Writes the attributes the XML constructor reads, with TimeoutTime formatted by
			// XmlConvert so it parses back regardless of culture; the invoke parameter goes into a
			// nested InvokeDataItem element before the end tag.
			fileWriter.WriteStartElement("MomentaryFunction");
			fileWriter.WriteAttributeString("Name", Name.EscapedName);
			fileWriter.WriteAttributeString("DefaultValue", DefaultValue);
			fileWriter.WriteAttributeString("InvokeValue", InvokeValue);
			fileWriter.WriteAttributeString("TimeoutTime", XmlConvert.ToString(TimeoutTime));
            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);			
			fileWriter.WriteEndElement();
		}


        // check that it is a valid boolean XML value (0,1,true,false)
        private bool IsValid {
            // The default value is optional here because the constructor can derive it afterwards;
            // any exception while parsing, including one on a null invoke value, yields false.
            get {
                try {
                    if (_defaultValue != null) {
                        XmlConvert.ToBoolean(_defaultValue);
                    }
                    XmlConvert.ToBoolean(_invokeValue);
                } catch (Exception) {
                    return false;
                }
                return true;
            }
        }

}

}
