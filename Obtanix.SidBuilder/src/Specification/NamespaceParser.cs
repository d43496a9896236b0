/*
 * Walks one Namespace element of the SID XML and, recursively, its nested Namespace elements,
 * handing each DataItem, LookupTable, Enumeration and EventStatus child to its own parser or Parse
 * method. Every nested parser receives the same descriptor dictionaries, so descriptors from the
 * whole tree collect in one shared set. One Stack of namespace names is also shared: each parser
 * pushes its name before reading its children and pops it afterwards, so during reading the stack
 * holds the path to the current namespace. Unrecognized attributes and elements are traced rather
 * than rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification.Descriptors;
using EnumerationDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumerationDescriptor;
using EventStatusDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor;

namespace Obtanix.SidBuilder.Specification
{
  internal class NamespaceParser
  {
    private readonly XmlNode _namespaceNode;
    private string _name;
    private readonly IDictionary _lookupTableDescriptors;
    private readonly IDictionary _arrayDescriptors;
    private readonly IDictionary _parameterDescriptors;
    private readonly Dictionary<ParameterName, SpecItemDescriptor> _functionParameterDescriptors;
    private readonly IDictionary _computedParamDescriptors;
    private readonly IDictionary _enumerationDescriptors;
    private readonly IDictionary _eventStatusDescriptors;
    private readonly IDictionary _bitVectorEventDescriptors;

    /// <summary>
    /// This contains every level of namespace depth from the top-level down to this namespace.
    /// </summary>
    private readonly Stack _fullNamePath;
    private readonly int _schemaVersion;

    /// <summary>
    /// Stores references only; ParseNamespace and the parsers it creates fill these dictionaries
    /// and change the stack in place.
    /// </summary>
    public NamespaceParser(int schemaVersion, XmlNode namespaceNode, IDictionary lookupTableDescriptors,
      IDictionary arrayDescriptors, IDictionary parameterDescriptors, Dictionary<ParameterName, SpecItemDescriptor> functionParameterDescriptors, IDictionary computedParamDescriptors,
      IDictionary enumerationDescriptors, IDictionary eventStatusDescriptors, IDictionary bitVectorEventDescriptors, Stack fullNamePath)
    {
      _schemaVersion = schemaVersion;
      _namespaceNode = namespaceNode;
      _lookupTableDescriptors = lookupTableDescriptors;
      _arrayDescriptors = arrayDescriptors;
      _parameterDescriptors = parameterDescriptors;
      _functionParameterDescriptors = functionParameterDescriptors;
      _computedParamDescriptors = computedParamDescriptors;
      _enumerationDescriptors = enumerationDescriptors;
      _eventStatusDescriptors = eventStatusDescriptors;
      _bitVectorEventDescriptors = bitVectorEventDescriptors;
      _fullNamePath = fullNamePath;
    }

    public void ParseNamespace()
    {
      foreach (XmlAttribute attributeNode in _namespaceNode.Attributes)
      {
        if (attributeNode.Name.Equals("Name"))
        {
          _name = attributeNode.Value;
          // Note: "." is not allowed as part of an enumerated symbol name. Any existing ones are converted to "..".
          _name = _name.Replace(".", "..");
          // Pushed onto the shared stack so that nested parsers and GetNamePrefix see this level;
          // the matching Pop runs only after every child has been handled, restoring the parent's
          // path.
          _fullNamePath.Push(_name);
        }
        else
          Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Data Item ({1}) in SID file.", attributeNode.Name, _name), "SID Parser");
      }

      // When no Name attribute is found, nothing was pushed, so returning before the children also
      // skips the Pop and leaves the caller's stack unchanged.
      if (_name == null)
      {
        Trace.WriteLine("Missing name attribute in Namespace definition in SID file.", "SID Parser");
        return;
      }

      // Children are handled in document order, and the prefix is rebuilt from the current stack
      // for each child that needs one.
      foreach (XmlNode childNode in _namespaceNode.ChildNodes)
      {
        // nested namespace
        if (childNode.Name.Equals("Namespace"))
          new NamespaceParser(_schemaVersion, childNode, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _functionParameterDescriptors,
            _computedParamDescriptors, _enumerationDescriptors, _eventStatusDescriptors, _bitVectorEventDescriptors, _fullNamePath).ParseNamespace();
        // data item
        else if (childNode.Name.Equals("DataItem"))
          new DataItemParser(_schemaVersion, childNode, _arrayDescriptors, _parameterDescriptors, _computedParamDescriptors, _enumerationDescriptors, GetNamePrefix()).ParseDataItem();
        // Lookup Table
        else if (childNode.Name.Equals("LookupTable"))
          new LookupTableParser(childNode, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _computedParamDescriptors).ParseTable();
        // Enumeration
        else if (childNode.Name.Equals("Enumeration"))
          EnumerationDescriptor.Parse(childNode, _enumerationDescriptors, GetNamePrefix());
        else if (childNode.Name.Equals("EventStatus"))
          EventStatusDescriptor.Parse(_schemaVersion, childNode, _eventStatusDescriptors, GetNamePrefix());
        else
          Trace.WriteLine($"Unsupported element ({childNode.Name}) found in Namespace ({_name}) in SID file.", "SID Parser");
      }

      // Pop the name off of the fullNamePath.
      _fullNamePath.Pop();
    }

    /// <summary>
    /// Returns null when the stack is empty; otherwise the dotted path of the namespaces currently
    /// on the stack.
    /// </summary>
    private string GetNamePrefix()
    {
      string result = null;
      foreach (object o in _fullNamePath)
      {
        // Stack enumerates from the top, so the innermost name comes first and each outer name is
        // prepended: with "A" pushed and then "B", result goes null, "B.", "A.B.", so a non-null
        // prefix ends in a dot.
        result = o + "." + result;
      }

      return result;
    }
  }
}
