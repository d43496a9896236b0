/*
 * Reads, edits, validates and writes a LegacyFunction1 element of a SID file: a function with an
 * invoke data item, a result data item and any number of argument data items. Unlike
 * FunctionDescriptor, it has no invoke value, confirmation or error messages, and it keeps its
 * items as parsed instead of resolving them through a shared parameter dictionary. Parse builds
 * one from XML and skips it when the name, invoke item or result item is missing. Write emits the
 * same element, attribute and children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Editors;
using Obtanix.SidBuilder.SidWriter;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    [TypeConverter(typeof(FunctionDescriptorConverter))]
    internal class LegacyFunction1Descriptor : IFunctionDescriptor
    {

        /// <summary>
        /// A FormatException from the constructor is traced and the function left out of
        /// functionDescriptors; other exceptions pass to the caller.
        /// </summary>
        public static void Parse(int schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            try
            {
                LegacyFunction1Descriptor LegacyFunction1Descriptor = new LegacyFunction1Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(LegacyFunction1Descriptor.Name, LegacyFunction1Descriptor);
            }
            catch (FormatException exception)
            {
                Trace.WriteLine("FormatException in LegacyFunction1Descriptor: " + exception.Message);
            }
        }

        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;
        private SpecItemDescriptor _resultParameterDescriptor;
        /// <summary>
        /// Filled directly by DataItemParser in the XML constructor, so its keys are whatever that
        /// parser uses.
        /// </summary>
        private IDictionary _parameterDescriptors = new Hashtable();

        public LegacyFunction1Descriptor(int schemaVersion, XmlNode functionNode)
        {
            IDictionary invokeDataItem = new Hashtable();
            IDictionary resultDataItem = new Hashtable();

            foreach (XmlNode functionAttribute in functionNode.Attributes)
            {
                if (functionAttribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(functionAttribute.Value);
                }
                else
                {
                    // Only Name is recognised; any other attribute is traced and ignored.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction1 ({1}) in SID file.", functionAttribute.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if(node.Name.Equals("InvokeDataItem"))
                {
                    new DataItemParser(schemaVersion, node, null, invokeDataItem, null, null).ParseDataItem();
                }
                else if (node.Name.Equals("ResultDataItem"))
                {
                    new DataItemParser(schemaVersion, node, null, resultDataItem, null, null).ParseDataItem();
                }
                else if (node.Name.Equals("ParameterDataItem"))
                {
                    // Unlike the invoke and result items, argument items are parsed straight into
                    // the field with no scratch map.
                    new DataItemParser(schemaVersion, node, null, _parameterDescriptors, null, null).ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction1 ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }

            // Only the name and both data items are required; there is no invoke value to check.
            if (_name == null ||
                invokeDataItem.Count < 1 ||
                resultDataItem.Count < 1)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name));
            }

            IEnumerator enumerator = invokeDataItem.Values.GetEnumerator();
            enumerator.MoveNext();
            // Stored directly instead of through the setter, so a parsed invoke item is never
            // checked for an integer type or read-only access. With several InvokeDataItems, the
            // one taken follows Hashtable order.
            _invokeParameterDescriptor = (SpecItemDescriptor)enumerator.Current;

            enumerator = resultDataItem.Values.GetEnumerator();
            enumerator.MoveNext();
            // The result item is picked the same way, as the first value from its map, and is also
            // left unchecked.
            _resultParameterDescriptor = (SpecItemDescriptor)enumerator.Current;
        }

        /// <summary>
        /// Sets the fields directly, skipping the setter checks. A null parameter map is replaced
        /// by an empty Hashtable so Validate and Write can enumerate it; a non-null one is kept by
        /// reference.
        /// </summary>
        public LegacyFunction1Descriptor(string name, SpecItemDescriptor invokeParameterDescriptor, SpecItemDescriptor resultParameterDescriptor, System.Collections.IDictionary parameterDescriptors)
        {
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
            _resultParameterDescriptor = resultParameterDescriptor;
            _parameterDescriptors = parameterDescriptors;

            if (_parameterDescriptors == null)
            {
                _parameterDescriptors = new Hashtable();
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
            get 
            {
                return _invokeParameterDescriptor; 
            }
            set 
            {
                // Rejects non-integer types and ReadOnly access with ArgumentException. Unlike
                // FunctionDescriptor, it leaves the descriptor's Access unchanged.
                if(!(value.DataTypeDescriptor is IntegerDescriptor))
                {
                    throw new ArgumentException("Value must be an integer type.", "InvokeParameterDescriptor");
                }
                if (value.Access == AccessType.ReadOnly)
                {
                    throw new ArgumentException("Value must be Read/Write.", "InvokeParameterDescriptor");
                }
                _invokeParameterDescriptor = value; 
            }
        }

        [Editor(typeof(FunctionEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter used to invoke the function.")]
        public SpecItemDescriptor ResultParameterDescriptor
        {
            get
            {
                return _resultParameterDescriptor;
            }
            set
            {
                // Applies the same rules as the invoke setter to the result item.
                if (!(value.DataTypeDescriptor is IntegerDescriptor))
                {
                    throw new ArgumentException("Value must be an integer type.", "ResultParameterDescriptor");
                }
                if (value.Access == AccessType.ReadOnly)
                {
                    throw new ArgumentException("Value must be Read/Write.", "ResultParameterDescriptor");
                }
                _resultParameterDescriptor = value;
            }
        }

        [Editor(typeof(FunctionParametersEditor), typeof(UITypeEditor))]
        [Description("The parameters used as arguments for the function.")]
        public IDictionary ParameterDescriptors
        {
            // Getter only, but the returned map is the live field, so an editor changes it in
            // place.
            get { return _parameterDescriptors; }
        }

        /// <summary>
        /// Reports a missing invoke or result item as an error and otherwise lets each one validate
        /// itself. Argument items are validated without their access being changed.
        /// </summary>
        public void Validate(IUserMessages messages)
        {
            if(_invokeParameterDescriptor == null)
            {
                messages.AddError("LegacyFunction: " + _name + " does not have an invoke parameter assigned.");
            }
            else
            {
                _invokeParameterDescriptor.Validate(messages);
            }

            if (_resultParameterDescriptor == null)
            {
	            messages.AddError("LegacyFunction: " + _name + " does not have a result parameter assigned.");
            }
            else
            {
                _resultParameterDescriptor.Validate(messages);
            }

            foreach (SpecItemDescriptor parameterDescriptor in _parameterDescriptors.Values)
            {
                parameterDescriptor.Validate(messages);
            }
        }

        public bool UsingInvokeParameter(string parameterName)
        {
            if (_invokeParameterDescriptor == null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison. Only the invoke item is checked, never the
            // result or argument items.
            return _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
        }

        /// <summary>
        /// Writes the LegacyFunction1 element with only a Name attribute, followed by the invoke,
        /// result and argument items in that order.
        /// </summary>
        public void Write(System.Xml.XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            fileWriter.WriteStartElement("LegacyFunction1");
            fileWriter.WriteAttributeString("Name", Name.EscapedName);
            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);
            sidFileWriter.WriteDataItem("ResultDataItem", ResultParameterDescriptor, true);

            // The count check skips the loop when the map is empty.
            if (ParameterDescriptors != null && ParameterDescriptors.Count > 0)
            {
                foreach (SpecItemDescriptor specItemDescriptor in ParameterDescriptors.Values)
                {
                    sidFileWriter.WriteDataItem("ParameterDataItem", specItemDescriptor, true);
                }
            }

            fileWriter.WriteEndElement();
        }
    }
}
