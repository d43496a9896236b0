/*
 * Maps a data-type XML element to an IDataTypeDescriptor, choosing the descriptor by element name
 * and reading the element's attributes and child elements. An element name it doesn't know yields
 * null rather than an error, and any exception raised while building is rethrown as an
 * XmlException with the same message. Arrays recurse through a fresh parser for their element
 * type, and multi-parameter arrays receive the expression the caller already parsed. The
 * enumeration dictionary and the schema version are only read, and are passed along to recursive
 * parsers and to descriptors that need them.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification.Descriptors;
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using ExpressionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.ExpressionDescriptor;
using BitFieldsDescriptor = Obtanix.SidBuilder.Specification.Descriptors.BitFieldsDescriptor;
using EnumeratedIntegerDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using EnumerationDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumerationDescriptor;
using MultiParameterArrayDescriptor = Obtanix.SidBuilder.Specification.Descriptors.MultiParameterArrayDescriptor;

namespace Obtanix.SidBuilder.Specification
{
    internal class DataTypeParser
    {
        private readonly IDictionary _enumerationDescriptors;
        private int _schemaVersion;

        public DataTypeParser(int schemaVersion, IDictionary enumerationDescriptors)
        {
            this._enumerationDescriptors = enumerationDescriptors;
            this._schemaVersion = schemaVersion;
        }

        /// <summary>
        /// Returns null for an unrecognized name so the caller can report an unsupported type. The
        /// catch carries over only the message, not the original exception type.
        /// </summary>
        public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode, ExpressionDescriptor expression)
        {
            try
            {
                switch (dataTypeNode.Name)
                {
                    case "Integer":
                    // Both names share one parser. Whether the result is enumerated depends on the
                    // Enumeration attribute, not on the element name.
                    case "EnumeratedInteger":
                        return ParseInteger(dataTypeNode);
                    case "Float":
                        return ParseFloat(dataTypeNode);
                    case "FixedReal":
                        return ParseFixedReal(dataTypeNode);
                    case "Boolean":
                        return ParseBoolean(dataTypeNode);
                    case "String":
                        // StringDescriptor and TimerDescriptor read their settings from the node
                        // themselves.
                        return new StringDescriptor(dataTypeNode, true, _schemaVersion);
                    case "Timer":
                        return new TimerDescriptor(dataTypeNode);
                    case "WGTime":
                        return new WgTimeDescriptor();
                    case "BitVector":
                        return ParseBitVector(dataTypeNode);
                    case "BitFields":
                    case "BitField":
                        return ParseBitField(dataTypeNode);
                    case "Array":
                        return ParseArray(dataTypeNode);
                    case "MultiParamArray":
                        return ParseMultiParamArray(dataTypeNode, expression);
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                throw new XmlException(ex.Message);
            }
        }

        /// <summary>
        /// Size is 0 and the value is signed when those attributes are absent.
        /// </summary>
        private IDataTypeDescriptor ParseInteger(XmlNode dataTypeNode)
        {
            Int32 size = 0;
            bool isSigned = true;
            ParameterName enumName = null;
            bool isEnumerated = false;

            foreach (XmlNode attributeNode in dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Size"))
                {
                    size = XmlConvert.ToInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("IsSigned"))
                {
                    isSigned = bool.Parse(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("Enumeration"))
                {
                    enumName = new ParameterName(attributeNode.Value);
                    isEnumerated = true;
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Integer definition.", "SID Parser");
                }
            }

            if (isEnumerated)
            {
                // The key is a newly built ParameterName, so the lookup succeeds only if the
                // dictionary treats it as equal to the stored key.
                if (enumName != null && _enumerationDescriptors.Contains(enumName))
                {
                    return new EnumeratedIntegerDescriptor(size, (EnumerationDescriptor)_enumerationDescriptors[enumName],
                                                           isSigned);
                }
                Trace.WriteLine(
                    string.Format("Cannot find Enumeration ({0}) in SID file.",
                                  enumName == null ? String.Empty : enumName.DisplayName), "SID Parser");
                // DataItemParser reports this null as an unsupported data type.
                return null;
            }

            return new IntegerDescriptor(size, isSigned);
        }

        private IDataTypeDescriptor ParseFloat(XmlNode dataTypeNode)
        {
            string precision = "Single";

            foreach (XmlNode attributeNode in dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Precision"))
                {
                    precision = attributeNode.Value;
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Float definition.", "SID Parser");
                }
            }
            // Any Precision other than exactly "Single", for example "Double" or "single", gives
            // double precision; a missing attribute gives single.
            return
                new FloatDescriptor(precision == "Single"
                                        ? FloatDescriptor.PrecisionEnum.Single
                                        : FloatDescriptor.PrecisionEnum.Double);
        }

        /// <summary>
        /// Whole and Fraction are 0 when absent.
        /// </summary>
        private IDataTypeDescriptor ParseFixedReal(XmlNode dataTypeNode)
        {
            Int32 whole = 0;
            Int32 fraction = 0;

            foreach (XmlNode attributeNode in dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Whole"))
                {
                    whole = XmlConvert.ToInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("Fraction"))
                {
                    fraction = XmlConvert.ToInt32(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Fixed Real definition.", "SID Parser");
                }
            }
            return new FixedRealDescriptor(whole, fraction);
        }

        private IDataTypeDescriptor ParseBoolean(XmlNode dataTypeNode)
        {
            int size = 0;

            foreach (XmlNode attributeNode in dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Size"))
                {
                    size = XmlConvert.ToInt32(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Boolean definition.", "SID Parser");
                }
            }
            return new BooleanDescriptor(size);
        }

        /// <summary>
        /// Builds one name per bit position. Size fixes the array length, and each element child
        /// fills the slot at its Position. Positions without a child stay null, and a later child
        /// with the same Position replaces the earlier name.
        /// </summary>
        private IDataTypeDescriptor ParseBitField(XmlNode dataTypeNode)
        {
            int size = 0;
            bool isSigned = true;

            foreach (XmlNode attributeNode in dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Size"))
                {
                    size = XmlConvert.ToInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("IsSigned"))
                {
                    isSigned = XmlConvert.ToBoolean(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Bit Vector definition.", "SID Parser");
                }
            }

            // Position must lie in 0 to Size-1; with Size 8, Position 8 throws, and ParseDataType
            // turns that into an XmlException. Without a Size attribute the array is empty, so any
            // bit child throws.
            string[] bits = new string[size];

            foreach (XmlNode bitDefinition in dataTypeNode.ChildNodes)
            {
                // Comments, text and whitespace between bit elements are skipped.
                if (bitDefinition.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                string name = null;
                int position = -1;
                foreach (XmlNode attributeNode in bitDefinition.Attributes)
                {
                    if (attributeNode.Name.Equals("Name"))
                    {
                        name = attributeNode.Value;
                    }
                    else if (attributeNode.Name.Equals("Position"))
                    {
                        position = XmlConvert.ToInt32(attributeNode.Value);
                    }
                    else
                    {
                        Trace.WriteLine("Unexpected attribute in Bit Vector Bits definition.", "SID Parser");
                    }
                }

                // Bits missing Name or Position are traced and skipped; the -1 default marks a
                // Position that never appeared.
                if ((name == null) || (position == -1))
                {
                    Trace.WriteLine(
                        string.Format("Missing attribute(s) in Bit Vector Bit definition for {0} in SID file.", name),
                        "SID Parser");
                    continue;
                }

                bits[position] = name;
            }
            return new BitFieldsDescriptor(size, isSigned, bits);
        }

        /// <summary>
        /// Same layout and bounds as ParseBitField, but each name is stored as a ParameterName for
        /// a BitVectorDescriptor.
        /// </summary>
        private IDataTypeDescriptor ParseBitVector(XmlNode dataTypeNode)
        {
            int size = 0;
            bool isSigned = true;

            foreach (XmlNode attributeNode in dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Size"))
                {
                    size = XmlConvert.ToInt32(attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("IsSigned"))
                {
                    isSigned = XmlConvert.ToBoolean(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Bit Vector definition.", "SID Parser");
                }
            }

            ParameterName[] bitVectorNames = new ParameterName[size];

            foreach (XmlNode bitDefinition in dataTypeNode.ChildNodes)
            {
                if (bitDefinition.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                string name = null;
                int position = -1;
                foreach (XmlNode attributeNode in bitDefinition.Attributes)
                {
                    if (attributeNode.Name.Equals("Name"))
                    {
                        name = attributeNode.Value;
                    }
                    else if (attributeNode.Name.Equals("Position"))
                    {
                        position = XmlConvert.ToInt32(attributeNode.Value);
                    }
                    else
                    {
                        Trace.WriteLine("Unexpected attribute in Bit Vector Bits definition.", "SID Parser");
                    }
                }

                if ((name == null) || (position == -1))
                {
                    Trace.WriteLine(
                        string.Format("Missing attribute(s) in Bit Vector Bit definition for {0} in SID file.", name),
                        "SID Parser");
                    continue;
                }

                bitVectorNames[position] = new ParameterName(name);
            }
            return new BitVectorDescriptor(size, isSigned, bitVectorNames);
        }

        /// <summary>
        /// Size is 0 when absent. The element type comes from the first child, parsed by a new
        /// parser with no expression, so nested arrays recurse the same way.
        /// </summary>
        private IDataTypeDescriptor ParseArray(XmlNode dataTypeNode)
        {
            int size = 0;

            foreach (XmlNode attributeNode in dataTypeNode.Attributes)
            {
                if (attributeNode.Name.Equals("Size"))
                {
                    size = XmlConvert.ToInt32(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Array definition.", "SID Parser");
                }
            }
            // The typed null selects the ArrayDescriptor constructor that takes the
            // Obtanix.Sid.Descriptors expression type, which differs from the aliased
            // ExpressionDescriptor.
            return new ArrayDescriptor(new DataTypeParser(_schemaVersion, _enumerationDescriptors).ParseDataType(dataTypeNode.FirstChild, null), size,
                                       (Obtanix.Sid.Descriptors.ExpressionDescriptor)null);
        }

        /// <summary>
        /// Each MultiParamArrayElement child is passed, together with the same list, to
        /// MultiParamArrayElementDescriptor.Parse. Other children are traced; node type isn't
        /// checked, so this includes comment nodes.
        /// </summary>
        private IDataTypeDescriptor ParseMultiParamArray(XmlNode dataTypeNode, ExpressionDescriptor expression)
        {
            var descriptors = new System.Collections.Generic.List<MultiParamArrayElementDescriptor>();

            for (int i = 0; i < dataTypeNode.ChildNodes.Count; i++)
            {
                if (dataTypeNode.ChildNodes[i].Name.Equals("MultiParamArrayElement"))
                {
                    MultiParamArrayElementDescriptor.Parse(_schemaVersion, dataTypeNode.ChildNodes[i], descriptors);
                }
                else
                {
                    Trace.WriteLine("Unexpected child node in MultiParamArray definition.", "SID Parser");
                }
            }

            // The expression may be null here when the item had no Expression child;
            // DataItemParser substitutes an empty one only for the item descriptor.
            return new MultiParameterArrayDescriptor(descriptors, expression);
        }
    }
}
