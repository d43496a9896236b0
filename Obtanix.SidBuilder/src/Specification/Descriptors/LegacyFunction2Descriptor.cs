/*
 * Reads, edits, validates and writes a LegacyFunction2 element of a SID file, the simplest
 * function form: a name and one invoke data item. Parse builds it from XML and leaves it out when
 * either part is missing. The setter checks an edited invoke item, but both constructors store it
 * directly without those checks. Write emits a LegacyFunction2 element with the Name attribute and
 * the invoke item.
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
    internal class LegacyFunction2Descriptor : IFunctionDescriptor
    {
        /// <summary>
        /// A FormatException from the constructor is traced and the function skipped; other
        /// exceptions reach the caller.
        /// </summary>
        public static void Parse(int schemaVersion, XmlNode functionNode, IDictionary functionDescriptors)
        {
            try
            {
                LegacyFunction2Descriptor LegacyFunction2Descriptor = new LegacyFunction2Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(LegacyFunction2Descriptor.Name, LegacyFunction2Descriptor);
            }
            catch (FormatException exception)
            {
                Trace.WriteLine("FormatException in LegacyFunction2Descriptor: " + exception.Message);
            }
        }

        private ParameterName _name;
        private SpecItemDescriptor _invokeParameterDescriptor;

        public LegacyFunction2Descriptor(int schemaVersion, XmlNode functionNode)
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
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction2 ({1}) in SID file.", functionAttribute.Name, _name), "SID Parser");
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
                    // Any child other than InvokeDataItem is traced and ignored, so such children
                    // are neither kept nor written back by Write.
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction2 ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }

            // Both the name and at least one invoke item are required; Parse catches the resulting
            // exception.
            if (_name == null ||
                invokeDataItem.Count < 1)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction2 definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction2 definition for {0} in SID file.", _name));
            }

            IEnumerator enumerator = invokeDataItem.Values.GetEnumerator();
            enumerator.MoveNext();
            // Takes the first value the Hashtable yields, without the setter's type and access
            // checks.
            _invokeParameterDescriptor = (SpecItemDescriptor)enumerator.Current;
        }

        /// <summary>
        /// Stores the given descriptor as is, bypassing the setter; a null here makes Validate
        /// report a missing invoke parameter.
        /// </summary>
        public LegacyFunction2Descriptor(string name, SpecItemDescriptor invokeParameterDescriptor)
        {
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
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
                // An edit must supply an integer-typed descriptor that is not ReadOnly. Either
                // failure throws ArgumentException before the field is assigned, so the old
                // descriptor stays.
                if (!(value.DataTypeDescriptor is IntegerDescriptor))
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

        /// <summary>
        /// Only the invoke item exists to check: it is reported when missing and otherwise
        /// validated by itself.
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
        /// Writes the element with a Name attribute and the single invoke item, and nothing else.
        /// </summary>
        public void Write(System.Xml.XmlTextWriter fileWriter, SidFileWriter sidFileWriter)
        {
            fileWriter.WriteStartElement("LegacyFunction2");
            fileWriter.WriteAttributeString("Name", Name.EscapedName);
            sidFileWriter.WriteDataItem("InvokeDataItem", InvokeParameterDescriptor, true);
            fileWriter.WriteEndElement();
        }

    }
}
