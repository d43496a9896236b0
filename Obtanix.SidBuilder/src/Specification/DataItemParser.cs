/*
 * Turns one data-item XML element into a spec item descriptor and adds it to one of three
 * dictionaries supplied by the caller. ParseDataItem reads the attributes first, then the
 * expression and the data type (taken from the element's first child), then the remaining child
 * elements. That order matters because initial values are converted through the data type
 * descriptor, and a multi-parameter array needs the expression. All intermediate results live in
 * instance fields, so one instance handles one element through one ParseDataItem call. Any failure
 * along the way is caught once at the top and written to the trace, and the item is not added.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification.Descriptors;
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using System.Linq;
using System.Reflection;
using ExpressionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.ExpressionDescriptor;
using MultiParameterArrayDescriptor = Obtanix.SidBuilder.Specification.Descriptors.MultiParameterArrayDescriptor;

namespace Obtanix.SidBuilder.Specification
{
    public class DataItemParser
    {
        private readonly XmlNode _dataItemNode;
        private string _name;
        private string _userName;
        private AccessType _access;
        private TextValue _initialValue;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private string _units;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private string _description;
        private UInt32 _nonVolatileGroupNumber;
        private IDataTypeDescriptor _dataTypeDescriptor;
        /// <summary>
        /// These dictionaries are owned by the caller and shared with other parsers. This class
        /// adds to at most one of the array, parameter and computed-parameter dictionaries, and
        /// only hands the enumeration dictionary on to DataTypeParser.
        /// </summary>
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;
        private readonly IDictionary _computedParamDescriptors;
        private readonly IDictionary _enumerationDescriptors;
        /// <summary>
        /// Prepended to the Name attribute to form the descriptor's name; the shorter constructor
        /// passes an empty string.
        /// </summary>
        private readonly string _namePrefix;
        /// <summary>
        /// Set only when an Expression child follows the first child. Its presence decides between
        /// a plain and a computed parameter.
        /// </summary>
        private ExpressionDescriptor _expressionDescriptor;
        private int _schemaVersion;

        /// <summary>
        /// Constructor for items whose names take no prefix.
        /// </summary>
        public DataItemParser(int schemaVersion,
            XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors,
                              IDictionary computedParamDescriptors, IDictionary enumerationDescriptors)
            : this(schemaVersion, dataItemNode, arrayDescriptors, parameterDescriptors, computedParamDescriptors,
                   enumerationDescriptors, string.Empty)
        {
        }

        /// <summary>
        /// Only stores the node and the dictionaries; nothing is parsed until ParseDataItem runs.
        /// </summary>
        public DataItemParser(int schemaVersion,
            XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors,
                              IDictionary computedParamDescriptors, IDictionary enumerationDescriptors,
                              string namePrefix)
        {
            _schemaVersion = schemaVersion;
            _dataItemNode = dataItemNode;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _computedParamDescriptors = computedParamDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _namePrefix = namePrefix;
        }

        /// <summary>
        /// Nothing is returned, so callers see the result only through the dictionary the
        /// descriptor lands in.
        /// </summary>
        public void ParseDataItem()
        {
            try
            {
                // ParseAttributes sets _name, which every later message uses. ParseDataType must
                // run before ParseSubElements because ParseInitialValue converts text with
                // _dataTypeDescriptor.
                ParseAttributes();
                ParseDataType();
                ParseSubElements();
                // For example, prefix "Tank" and Name "Level" give "TankLevel"; no separator is
                // added.
                string paramName = _namePrefix + _name;

                SpecItemDescriptor specItemDescriptor;
                // The type check is exact, so a subclass of MultiParameterArrayDescriptor would
                // fall to the branches below.
                if (_dataTypeDescriptor.GetType() == typeof(MultiParameterArrayDescriptor))
                {
                    //ensure _expressionDescriptor isn't empty
                    if (this._expressionDescriptor == null)
                    {
                        // The multi-parameter array item is built with a non-null expression even
                        // when the element had no Expression child.
                        this._expressionDescriptor = new ExpressionDescriptor();
                    }

                    specItemDescriptor = new MultiParamArrayParameterDescriptor(paramName, _access, _dataTypeDescriptor,
                                           _readSecurityLevel, _writeSecurityLevel, _initialValue, _minimum,
                                           _maximum, _units, _description, _nonVolatileGroupNumber,
                                           this._expressionDescriptor);
                    // Multi-parameter arrays go to the array dictionary, where LookupTableParser
                    // later finds output and index arrays.
                    _arrayDescriptors.Add(specItemDescriptor.Name, specItemDescriptor);
                }
                else if (_dataTypeDescriptor != null)
                {
                    // An Expression child turns the item into a computed parameter; without one it
                    // is a plain parameter.
                    if (_expressionDescriptor == null)
                    {
                        specItemDescriptor = new SpecItemDescriptor(paramName, _access,
                                                                    _dataTypeDescriptor, _readSecurityLevel,
                                                                    _writeSecurityLevel,
                                                                    _initialValue, _minimum,
                                                                    _maximum, _units, _description,
                                                                    _nonVolatileGroupNumber);
                        _parameterDescriptors.Add(specItemDescriptor.Name, specItemDescriptor);
                    }
                    else
                    {
                        // The data type descriptor isn't passed to a computed parameter; here it
                        // serves only during parsing, for example to convert the initial value.
                        specItemDescriptor = new ComputedParameterDescriptor(paramName, _access,
                                                                            _readSecurityLevel,
                                                                            _writeSecurityLevel,
                                                                            _initialValue, _minimum,
                                                                            _maximum, _units, _description,
                                                                            _nonVolatileGroupNumber,
                                                                            _expressionDescriptor);
                        _computedParamDescriptors.Add(specItemDescriptor.Name, specItemDescriptor);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything above, including anything the dictionary's Add throws, so one
                // bad item doesn't stop the caller. _name can still be null here if
                // ParseAttributes failed before or without finding Name.
                Trace.WriteLine(string.Format("Error in Data Item element ({0}): {1}", _name, ex.Message),
                                "SID Builder Project");
            }
        }

        /// <summary>
        /// Unknown attributes are only traced. Name is required, UserName falls back to Name, and
        /// UserVisible="false" changes the access type.
        /// </summary>
        private void ParseAttributes()
        {
            // An item is visible when the attribute is absent.
            bool userVisible = true;
            foreach (XmlNode attributeNode in _dataItemNode.Attributes)
            {
                switch (attributeNode.Name)
                {
                    case "Name":
                        _name = attributeNode.Value;
                        break;
                    case "UserName":
                        _userName = attributeNode.Value;
                        break;
                    case "Access":
                        _access = GetAccess(attributeNode.Value);
                        break;
                    case "UserVisible":
                        // The value is lowercased because XmlConvert.ToBoolean accepts only
                        // "true", "false", "1" or "0". This way "True" is also accepted, while
                        // other text throws and the item is dropped.
                        userVisible = XmlConvert.ToBoolean(attributeNode.Value.ToLower());
                        break;
                    default:
                        Trace.WriteLine(
                            string.Format("Unexpected attribute ({0}) in Data Item ({1}) in SID file.",
                                          attributeNode.Name, _name), "SID Builder Project");
                        break;
                }
            }
            if (_name == null)
            {
                // Thrown out to ParseDataItem, which traces it and adds nothing.
                throw new FormatException(
                    string.Format("Missing attribute(s) in Data Item definition for {0} in SID Builder Project file.",
                                  _name));
            }
            if (_userName == null)
            {
                _userName = _name;
            }
            // This check runs after the loop, so attribute order doesn't matter. Only ReadWrite is
            // changed; every other access type stays as given.
            if (!userVisible)
            {
                if (_access == AccessType.ReadWrite)
                    _access = AccessType.HiddenWrite;
            }
        }

        /// <summary>
        /// Any failure, including a null result for an unrecognized type element, is rethrown as a
        /// FormatException that carries the item name and the inner message. The null case's own
        /// FormatException passes through this catch, so it ends up wrapped twice.
        /// </summary>
        private void ParseDataType()
        {
            try
            {
                // The expression must be known first, because DataTypeParser passes it into a
                // multi-parameter array descriptor.
                ParseExpressionDescriptor();

                // The data type is always read from the first child node, so the type element must
                // come first in the data item.
                _dataTypeDescriptor = new DataTypeParser(_schemaVersion, _enumerationDescriptors).ParseDataType(_dataItemNode.FirstChild, _expressionDescriptor);


                if (_dataTypeDescriptor == null)
                {
                    throw new FormatException(
                        string.Format("Unsupported Data Type found in Data Item ({0}) in SID Builder Project file.",
                                      _name));
                }
            }
            catch (Exception ex)
            {
                throw new FormatException(
                    string.Format(
                        "Exception thrown while parsing Data Type in Data Item ({0}) in SID Builder Project file.  {1}",
                        _name, ex.Message));
            }
        }


        /// <summary>
        /// Parses the expression descriptor before the data type, independent of the order of the data item's elements.
        /// </summary>
        private void ParseExpressionDescriptor()
        {
          
            // Index 0 is skipped because it holds the data type. If several Expression children
            // exist, the last one wins.
            Int32 j = 1;
            for (; j < _dataItemNode.ChildNodes.Count; j++)
            {
                if ((_dataItemNode.ChildNodes[j]).Name.Equals("Expression"))
                {
                    _expressionDescriptor =
                        new ExpressionDescriptor(_dataItemNode.ChildNodes[j]);
                }
            }
        }

        /// <summary>
        /// Handles every child after the first. A repeated element overwrites the earlier value,
        /// except Security, whose Read and Write entries combine.
        /// </summary>
        private void ParseSubElements()
        {
            // Reset so that limits the element doesn't give stay null.
            _minimum = null;
            _maximum = null;
            for (Int32 j = 1; j < _dataItemNode.ChildNodes.Count; j++)
            {
                XmlNode subNode = _dataItemNode.ChildNodes[j];
                switch (subNode.Name)
                {
                    case "Expression":
                        // Already consumed by ParseExpressionDescriptor.
                        break;
                    case "InitialValue":
                        ParseInitialValue(subNode);
                        break;
                    case "Minimum":
                        _minimum = ParseRange(subNode);
                        break;
                    case "Maximum":
                        _maximum = ParseRange(subNode);
                        break;
                    case "Units":
                        // Units and Description keep the inner text exactly, including any
                        // surrounding whitespace.
                        _units = subNode.InnerText;
                        break;
                    case "Security":
                        ParseSecurity(subNode);
                        break;
                    case "Description":
                        _description = subNode.InnerText;
                        break;
                    case "NonVolatileGroupId":
                        // UInt32.Parse throws on empty, negative or non-numeric text. The
                        // exception reaches ParseDataItem and the item is dropped.
                        _nonVolatileGroupNumber = UInt32.Parse(subNode.InnerText);
                        break;
                    default:
                        Trace.WriteLine(
                            string.Format(
                                "Unsupported Element ({0}) found in Data Item ({1}) in SID Builder Project file.",
                                    subNode.Name, _name), "SID Builder Project");
                        break;
                }
            }
        }

        /// <summary>
        /// Converts the text with the item's data type. An ArgumentException from the conversion is
        /// traced and leaves _initialValue as it was; other exceptions reach ParseDataItem.
        /// </summary>
        private void ParseInitialValue(XmlNode initialValueNode)
        {
            if (initialValueNode.InnerText == null)
            {
                return;
            }
            try
            {
                _initialValue = _dataTypeDescriptor.CreateValue(initialValueNode.InnerText);
            }
            catch (ArgumentException)
            {
                Trace.WriteLine(
                    string.Format("Invalid InitialValue for Data Item ({0}) in SID Builder Project file.", _name),
                    "SID Builder Project");
            }
        }

        /// <summary>
        /// Two layouts are accepted. With at least one attribute, the first child must be a
        /// Constant or ParameterValue element, and Inclusive (default true) sets whether the limit
        /// is inclusive. With no attributes, the whole inner text is taken as an inclusive
        /// constant. Null is returned after tracing when the attributed form has no children or an
        /// unknown first child.
        /// </summary>
        private RangeLimitDescriptor ParseRange(XmlNode rangeLimitNode)
        {
            var rangeLimitInclusive = true;
            int count = rangeLimitNode.Attributes.Count;
            if (count >= 1)
            {
                // With attributes present, a child element must name the kind of limit.
                if (!rangeLimitNode.HasChildNodes)
                {
                    Trace.WriteLine(
                        string.Format(
                            "Missing range type node in Data Item ({0}) in SID Builder Project file.",
                            _name), "SID Builder Project");
                    return null;
                }

                foreach (XmlNode attributeNode in rangeLimitNode.Attributes)
                {
                    if (attributeNode.Name.Equals("Inclusive"))
                    {
                        // bool.Parse accepts "true" or "false" in any letter case. Other text
                        // throws FormatException, which drops the whole item.
                        rangeLimitInclusive = bool.Parse(attributeNode.Value);
                    }
                    else
                    {
                        Trace.WriteLine(
                            string.Format(
                                "Unexpected range attribute ({0}) in Data Item ({1}) in SID Builder Project file.",
                                attributeNode, _name), "SID Builder Project");
                    }
                }

                if (rangeLimitNode.ChildNodes[0].Name.Equals("Constant"))
                {
                    // Each construction here passes exactly one of a constant and a parameter
                    // name, and leaves the other null.
                    return new RangeLimitDescriptor(rangeLimitInclusive,
                        new TextValue(rangeLimitNode.ChildNodes[0].InnerText),
                        null);
                }
                else if (rangeLimitNode.ChildNodes[0].Name.Equals("ParameterValue"))
                {
                    // The limit comes from another parameter's value, referenced by its name.
                    return new RangeLimitDescriptor(rangeLimitInclusive, null,
                        new ParameterName(rangeLimitNode.ChildNodes[0].InnerText));
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected range type node ({0}) in Data Item ({1}) in SID Builder Project file.",
                            rangeLimitNode.ChildNodes[0], _name), "SID Builder Project");
                    return null;
                }
            }
            else
            { 
                //UIN 4.0 data items didn't have child nodes for constants
                return new RangeLimitDescriptor(rangeLimitInclusive, new TextValue(rangeLimitNode.InnerText), null);
            }
        }

        /// <summary>
        /// Each Security element sets one level. Read sets the read level and raises the write
        /// level to at least that value; Write takes the larger of its own level and the current
        /// read level. For example, Read 3 then Write 1 gives read 3, write 3, and Write 4 then
        /// Read 2 gives read 2, write 4.
        /// </summary>
        private void ParseSecurity(XmlNode securityNode)
        {
            string operation = String.Empty;
            // Level is 0 when the attribute is absent; int.Parse throws on non-numeric text, which
            // drops the item.
            int level = 0;
            foreach (XmlNode attributeNode in securityNode.Attributes)
            {
                if (attributeNode.Name.Equals("Operation"))
                {
                    operation = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Level"))
                {
                    level = int.Parse(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected security attribute ({0}) in Data Item ({1}) in SID Builder Project file.",
                            attributeNode, _name), "SID Builder Project");
                }
            }
            switch (operation)
            {
                case "Read":
                    _readSecurityLevel = level;
                    _writeSecurityLevel = Math.Max(_readSecurityLevel, _writeSecurityLevel);
                    break;
                case "Write":
                    _writeSecurityLevel = Math.Max(_readSecurityLevel, level);
                    break;
                // A missing or unknown Operation is traced and changes neither level.
                default:
                    Trace.WriteLine(
                        string.Format(
                            "Unsupported Security Operation ({0}) in Data Item ({1}) in SID Builder Project file.",
                            operation, _dataItemNode.Name), "SID Builder Project");
                    break;
            }
        }

        /// <summary>
        /// Compares the text with the enum member names, case-sensitively. Any other text is traced
        /// and treated as ReadOnly.
        /// </summary>
        private AccessType GetAccess(string access)
        {
            if (access.Equals(AccessType.ReadOnly.ToString()))
            {
                return AccessType.ReadOnly;
            }
            if (access.Equals(AccessType.ReadWrite.ToString()))
            {
                return AccessType.ReadWrite;
            }
            if (access.Equals(AccessType.DeviceOnlyWrite.ToString()))
            {
                return AccessType.DeviceOnlyWrite;
            }
            if (access.Equals(AccessType.HiddenWrite.ToString()))
            {
                return AccessType.HiddenWrite;
            }
            if (access.Equals(AccessType.HiddenRead.ToString()))
            {
                return AccessType.HiddenRead;
            }
            if (access.Equals(AccessType.DeviceOnlyHiddenWrite.ToString()))
            {
                return AccessType.DeviceOnlyHiddenWrite;
            }

            Trace.WriteLine(
                string.Format("Unsupported Access type ({0}) in Data Item ({1}) in SID Builder Project file.",
                              access, _name), "SID Builder Project");
            return AccessType.ReadOnly;
        }
    }
}
