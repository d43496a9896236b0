/*
 * Reads, edits, validates and writes a LegacyFunction3 element of a SID file: a name and one
 * invoke data item that must be an 8-bit integer. Unlike the other legacy forms, both constructors
 * assign the invoke item through the setter. The setter checks the item, then rewrites its data
 * type and sets its range to 0 through 255, changing the passed descriptor in place. The XML
 * constructor turns a rejection by the setter into a FormatException, so Parse traces it and skips
 * the function like any other incomplete definition.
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
    internal class LegacyFunction3Descriptor : IFunctionDescriptor
    {
        /// <summary>
        /// A FormatException is traced and the function skipped, including the one raised for a
        /// rejected invoke item; other exceptions reach the caller.
        /// </summary>
        public static void Parse(int schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            try
            {
                LegacyFunction3Descriptor LegacyFunction3Descriptor = new LegacyFunction3Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(LegacyFunction3Descriptor.Name, LegacyFunction3Descriptor);
            }
            catch (FormatException exception)
            {
                Trace.WriteLine("FormatException in LegacyFunction3Descriptor: " + exception.Message);
            }
        }

        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;

        public LegacyFunction3Descriptor(int schemaVersion, XmlNode functionNode)
        {
            IDictionary invokeDataItem = new Hashtable();

            foreach (XmlNode functionAttribute in functionNode.Attributes)
            {
                if (functionAttribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(functionAttribute.Value);
                }
                else
                {
                    // Only Name is recognised; other attributes are traced and ignored.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction3 ({1}) in SID file.", functionAttribute.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if (node.Name.Equals("InvokeDataItem"))
                {
                    new DataItemParser(schemaVersion, node, null, invokeDataItem, null, null).ParseDataItem();
                }
                else
                {
                    // Any child other than InvokeDataItem is traced and ignored, and is not
                    // written back.
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction3 ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }

            // Both the name and at least one invoke item are required before the setter runs.
            if (_name == null ||
                invokeDataItem.Count < 1)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.", _name));
            }

            IEnumerator enumerator = invokeDataItem.Values.GetEnumerator();
            enumerator.MoveNext();
            // Goes through the setter, so a file with a non-8-bit or read-only invoke item throws
            // ArgumentException, which is rethrown as FormatException for Parse to trace.
            try
            {
                InvokeParameterDescriptor = (SpecItemDescriptor)enumerator.Current;
            }
            catch (ArgumentException exception)
            {
                throw new FormatException(exception.Message, exception);
            }
        }

        /// <summary>
        /// Goes through the setter, so a descriptor that is not an 8-bit integer, or is read-only,
        /// throws ArgumentException straight to the caller, with no conversion to FormatException.
        /// </summary>
        public LegacyFunction3Descriptor(string name, SpecItemDescriptor invokeParameterDescriptor)
        {
            _name = new ParameterName(name);
            InvokeParameterDescriptor = invokeParameterDescriptor;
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
                // An integer type alone is not enough: a 16-bit integer item, for example, fails
                // here because Size is 16, not 8.
                if (!(value.DataTypeDescriptor is IntegerDescriptor) ||
                    ((IntegerDescriptor)value.DataTypeDescriptor).Size != 8)
                {
                    throw new ArgumentException("Value must be an integer type of size 8.", "InvokeParameterDescriptor");
                }
                // ReadOnly is rejected; any other access value is kept as it is.
                if (value.Access == AccessType.ReadOnly)
                {
                    throw new ArgumentException("Value must be Read/Write.", "InvokeParameterDescriptor");
                }
                // The field is stored first, and the next line reads the size back from it. The
                // check above makes that size 8 every time.
                _invokeParameterDescriptor = value;
                // Replaces the data type with a new IntegerDescriptor of the same size, passing
                // false as the second argument, so anything the old data type held beyond its size
                // is dropped.
                _invokeParameterDescriptor.SetDataTypeDescriptor(new IntegerDescriptor(((IntegerDescriptor)_invokeParameterDescriptor.DataTypeDescriptor).Size, false), null);
                // The limits are built as text from byte values, giving "0" here and "255" on the
                // next line, the full range of a byte.
                _invokeParameterDescriptor.Minimum = new RangeLimitDescriptor(true, new TextValue(((byte)0).ToString()));
                _invokeParameterDescriptor.Maximum = new RangeLimitDescriptor(true, new TextValue(((byte)255).ToString()));
            }
        }

        /// <summary>
        /// Reports a missing invoke item as an error; otherwise the item validates itself, already
        /// reshaped by the setter.
        /// </summary>
        public void Validate(IUserMessages messages)
        {
            if (_invokeParameterDescriptor == null)
            {
                messages.AddError("LegacyFunction: " + _name + " does not have an invoke parameter assigned.");
            }
            else
            {
                _invokeParameterDescriptor.Validate(messages);
            }
        }

        public bool UsingInvokeParameter(string parameterName)
        {
            if (_invokeParameterDescriptor == null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison against the invoke item's display name.
            return _invokeParameterDescriptor.Name.DisplayName.Equals(parameterName);
        }

        /// <summary>
        /// Writes the element with a Name attribute and the reshaped invoke item.
        /// </summary>
        public void Write(System.Xml.XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            fileWriter.WriteStartElement("LegacyFunction3");
            fileWriter.WriteAttributeString("Name", Name.EscapedName);
            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);
            fileWriter.WriteEndElement();
        }

    }
}
