/*
 * Builds a lookup-table descriptor from one table element and adds it to the lookup-table
 * dictionary, after checking it against arrays and parameters already collected. ParseTable reads
 * the OutputArray attribute and the Index children. It then checks that the output array and each
 * index array exist in the array dictionary, that their sizes agree, and that each input names a
 * known plain or computed parameter. Each stage stops at the first problem, traces it and returns
 * without adding anything. Index array names and input names are kept in parallel lists, so the
 * i-th index array pairs with the i-th input in the finished descriptor.
 */
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification.Descriptors;
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using LookupTableDescriptor = Obtanix.SidBuilder.Specification.Descriptors.LookupTableDescriptor;

namespace Obtanix.SidBuilder.Specification
{
    public class LookupTableParser
    {
        private readonly XmlNode _tableNode;
        private ParameterName _outputArrayName;
        private SpecItemDescriptor _outputArrayDescriptor;
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _paramDescriptors;
        private readonly IDictionary _computedParamDescriptors;
        private readonly IDictionary _lookupTableDescriptors;
        /// <summary>
        /// Filled during validation, in the same order as _indexArrayNames.
        /// </summary>
        private readonly ArrayList _indexArrayDescriptors = new ArrayList(2);
        private readonly ArrayList _inputParameterNames = new ArrayList(2);
        private readonly ArrayList _indexArrayNames = new ArrayList(2);

        public LookupTableParser(XmlNode tableNode, IDictionary lookupTableDescriptors, IDictionary arrayDescriptors, IDictionary paramDescriptors,
                                 IDictionary computedParamDescriptors)
        {
            _tableNode = tableNode;
            _arrayDescriptors = arrayDescriptors;
            _paramDescriptors = paramDescriptors;
            _computedParamDescriptors = computedParamDescriptors;
            _lookupTableDescriptors = lookupTableDescriptors;
        }

        /// <summary>
        /// The dictionaries must already hold the arrays and parameters the table refers to, so
        /// tables are parsed after the data items they name.
        /// </summary>
        public void ParseTable()
        {
            if (!Parse())
            {
                return;
            }

            if (!ValidateLookupTable())
            {
                return;
            }
            // The lists become typed arrays in insertion order, which keeps each index array
            // aligned with its input.
            var lookupTableDescriptor = new LookupTableDescriptor(_outputArrayDescriptor,
                                                                  (SpecItemDescriptor[])
                                                                  _indexArrayDescriptors.ToArray(typeof(SpecItemDescriptor)),
                                                                  (ParameterName[])
                                                                  _inputParameterNames.ToArray(typeof(ParameterName)));
            _lookupTableDescriptors.Add(lookupTableDescriptor.Name, lookupTableDescriptor);
        }

        private bool Parse()
        {
            foreach (XmlNode attributeNode in _tableNode.Attributes)
            {
                if (attributeNode.Name.Equals("OutputArray"))
                {
                    _outputArrayName = new ParameterName(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format("Unexpected attribute ({0}) in Lookup Table ({1}) in SID file.",
                                      attributeNode.Name, _outputArrayName), "SID Parser");
                }
            }
            if (_outputArrayName == null)
            {
                Trace.WriteLine(
                    "Missing output array name attribute in Lookup Table definition in SID file.",
                        "SID Parser");
                return false;
            }

            // Each Index child adds one index/input pair, and the first incomplete one aborts the
            // table. Other children, including comments, are only traced.
            foreach (XmlNode tableDataNode in _tableNode.ChildNodes)
            {
                if (tableDataNode.Name.Equals("Index"))
                {
                    if (!ParseIndex(tableDataNode))
                    {
                        return false;
                    }
                }
                else
                {
                    Trace.WriteLine(
                        string.Format("Unsupported Element ({0}) found in Namespace ({1}) in SID file.",
                                      tableDataNode.Name, _outputArrayName), "SID Parser");
                }
            }
            return true;
        }

        private bool ParseIndex(XmlNode indexNode)
        {
            string name = null;
            string input = null;

            foreach (XmlNode attributeNode in indexNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    name = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Input"))
                {
                    input = attributeNode.Value;
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected Lookup Table Index attribute ({0}) in Lookup Table ({1}) in SID file.", attributeNode,
                            _outputArrayName), "SID Parser");
                }
            }
            // Both attributes are required, and a pair is added only when it is complete, so the
            // two lists always have the same length.
            if (name == null || input == null)
            {
                Trace.WriteLine(
                    string.Format("Missing attribute(s) in Lookup Table Index definition in Lookup Table ({0}) in SID file.",
                                    _outputArrayName), "SID Parser");
                return false;
            }
            _indexArrayNames.Add(new ParameterName(name));
            _inputParameterNames.Add(new ParameterName(input));
            return true;
        }

        private bool ValidateLookupTable()
        {
            if (_arrayDescriptors.Contains(_outputArrayName))
            {
                _outputArrayDescriptor = (SpecItemDescriptor)_arrayDescriptors[_outputArrayName];
            }
            else
            {
                Trace.WriteLine(
                    string.Format("Cannot find Lookup Table output array ({0}) in SID file.", _outputArrayName),
                    "SID Parser");
                return false;
            }

            // A table needs at least one index.
            if (_indexArrayNames.Count < 1)
            {
                Trace.WriteLine(
                    string.Format("Incomplete lookup table definition in Lookup Table ({0}) in SID file.",
                                  _outputArrayName), "SID Parser");
                return false;
            }

            if (!ValidateIndexArrayNames())
            {
                return false;
            }
            if (!ValidateArraySizes())
            {
                return false;
            }

            return ValidateInputNames();
        }

        /// <summary>
        /// Index arrays are checked in definition order, and each is resolved to its descriptor for
        /// the size check and the final descriptor.
        /// </summary>
        private bool ValidateIndexArrayNames()
        {
            foreach (ParameterName indexName in _indexArrayNames)
            {
                if (_arrayDescriptors.Contains(indexName))
                {
                    _indexArrayDescriptors.Add(_arrayDescriptors[indexName]);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Lookup Table Index ({0}) was not defined prior to defining Lookup Table ({1}) in SID file.",
                            indexName, _outputArrayName), "SID Parser");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Multiplies the index array sizes and requires the output size to equal that product or
        /// to be one less. For example, index sizes 3 and 4 give 12, so an output of 12 or 11
        /// passes and 10 fails.
        /// </summary>
        private bool ValidateArraySizes()
        {
            Int32 arraySize = 1;
            foreach (SpecItemDescriptor arrayDescriptor in _indexArrayDescriptors)
            {
                // Each cast expects the descriptor's data type to implement IArrayDescriptor. One
                // that doesn't throws InvalidCastException, which nothing in this class catches.
                arraySize *= ((IArrayDescriptor)arrayDescriptor.DataTypeDescriptor).Size;
            }
            int outputSize = ((IArrayDescriptor)_outputArrayDescriptor.DataTypeDescriptor).Size;
            if ((outputSize != arraySize) && (outputSize != arraySize - 1))
            {
                Trace.WriteLine(
                    string.Format(
                        "Lookup Table Output ({0}) is not of the proper size for the defined Lookup Table Index(s) in the SID file.",
                        _outputArrayName), "SID Parser");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each input must already exist as a plain or computed parameter; entries in the array
        /// dictionary don't count.
        /// </summary>
        private bool ValidateInputNames()
        {
            foreach (ParameterName inputName in _inputParameterNames)
            {
                if (inputName != null)
                {
                    if (!_paramDescriptors.Contains(inputName) && !_computedParamDescriptors.Contains(inputName))
                    {
                        Trace.WriteLine(
                            string.Format(
                                "Lookup Table Input ({0}) was not defined prior to defining Lookup Table ({1}) in SID file.",
                                inputName, _outputArrayName), "SID Parser");
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
