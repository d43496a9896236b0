/*
 * Holds a named enumeration: a map from element names to integer values, with a display name and a
 * used flag for each element. It is read from SID spec XML or copied from a Obtanix.Sid
 * enumeration, and written back as XML. Parse builds one descriptor from an Enumeration node and
 * adds it to the caller's dictionary under its name, skipping nodes that raise FormatException.
 * Update merges a newer element set into the existing element objects, so references to them stay
 * valid. The range limits and the SID output look only at elements whose IsUsed is true, while the
 * spec output keeps every element and its flag.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
   /// <summary>
   /// Encapsulates and internal representation of the specification 
   /// </summary>
   /// <remarks>
   /// EnumerationDescriptor.cs
   /// </remarks>  
   [Serializable]
   public class EnumerationDescriptor
   {
      /// <summary>
      /// Single point for file format verification and parsing.
      /// </summary>
      /// <param name="enumerationNode">XML Node that defines this enumeration's format.</param>
      /// <param name="enumerationDescriptors">List of enumeration descriptors the parsed enumeration is added to.</param>
      public static void Parse(XmlNode enumerationNode, IDictionary enumerationDescriptors)
      {
         // Delegates with an empty prefix, so the enumeration name is exactly the Name attribute.
         Parse(enumerationNode, enumerationDescriptors, string.Empty);
      }

      /// <summary>
      /// Single point for file format verification and parsing.
      /// </summary>
      /// <param name="enumerationNode">XML Node that defines this enumeration's format.</param>
      /// <param name="enumerationDescriptors">List of enumeration descriptors the parsed enumeration is added to.</param>
      /// <param name="namePrefix">Determines prefix format for the fully qualified enumeration naming convention.</param>
      public static void Parse(XmlNode enumerationNode, IDictionary enumerationDescriptors, string namePrefix)
      {
         // Only FormatException is caught and traced, so an enumeration missing its Name, or an
         // element missing Name or Value, is skipped. Other exceptions, such as ArgumentException
         // from a name already in the dictionary or a repeated element name, reach the caller.
         try
         {
            EnumerationDescriptor enumerationDescriot = new EnumerationDescriptor(enumerationNode, namePrefix);
            enumerationDescriptors.Add(enumerationDescriot.Name, enumerationDescriot);
         }
         catch (FormatException ex)
         {
            Trace.WriteLine("FormatException in EnumerationDescriptor: " + ex.Message);
         }
      }

      /// <summary>
      /// Text of the optional Else attribute; Write emits it only when it is not empty.
      /// </summary>
      private string _elseText = string.Empty;
      /// <summary>
      /// Keyed by element Name; Dictionary.Add rejects a second element with the same Name.
      /// </summary>
      private Dictionary<string, EnumerationElement> _elements = new Dictionary<string, EnumerationElement>();
      private ParameterName _name;

      /// <summary>
      /// Each entry's key becomes both the element Name and UserName, and every element is marked
      /// used. Each value must be a boxed int for the cast to succeed.
      /// </summary>
      public EnumerationDescriptor(string name, ListDictionary elements)
      {
         _name = new ParameterName(name);
         foreach (DictionaryEntry el in elements)
         {
            _elements.Add((string)el.Key, new EnumerationElement((string)el.Key, (int)el.Value, (string)el.Key, true));
         }
      }

      /// <summary>
      /// Copies a library enumeration and shares its name object. Each element becomes a used
      /// element with UserName equal to Name, and its value is cast to int.
      /// </summary>
      public EnumerationDescriptor(Obtanix.Sid.Descriptors.EnumerationDescriptor descriptor)
      {
         _name = descriptor.Name;
         foreach (Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement el in descriptor.Elements)
         {
            _elements.Add(el.Name, new EnumerationElement(el.Name, (int)el.Value, el.Name, true));
         }
      }

      /// <summary>
      /// Reads the Name and Else attributes, then one element per Element child. The name is the
      /// prefix followed by the Name attribute, so prefix "Motor." with Name "Mode" gives
      /// "Motor.Mode". Unknown attributes and child nodes are only traced.
      /// </summary>
      public EnumerationDescriptor(XmlNode enumerationNode, string namePrefix)
      {
         foreach (XmlNode xmlAttributeNode in enumerationNode.Attributes)
         {
            if (xmlAttributeNode.Name.Equals("Name"))
            {
               _name = new ParameterName(namePrefix + xmlAttributeNode.Value);
            }
            else if (xmlAttributeNode.Name.Equals("Else"))
            {
               _elseText = xmlAttributeNode.Value;
            }
            else
            {
               Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Enumeration ({1}) in SID file.", xmlAttributeNode.Name, _name), "SID Parser");
            }
         }

         // Without a Name attribute the enumeration cannot be keyed, so construction fails with
         // FormatException before any element is parsed.
         if (_name == null)
         {
            Trace.WriteLine(string.Format("Missing Name attribute in Enumeration definition for {0} in SID file.", _name), "SID Parser");
            throw new FormatException(string.Format("Missing attribute(s) in Enumeration definition for {0} in SID file.", _name));
         }

         foreach (XmlNode xmlElementNode in enumerationNode.ChildNodes)
         {
            if (xmlElementNode.Name.Equals("Element"))
            {
               ParseElement(xmlElementNode);
            }
            else
            {
               Trace.WriteLine(string.Format("Unsupported element ({0}) found in Enumeration ({1}) in SID file.", xmlElementNode.Name, _name), "SID Parser");
            }
         }
      }

      /// <summary>
      /// Reads one Element node. Name and Value are required, UserName falls back to Name, and
      /// IsUsed defaults to true.
      /// </summary>
      private void ParseElement(XmlNode elementNode)
      {
         string elementName = null;
         string elementUserName = null;
         int elementValue = 0;
         bool elementIsUsed = true;
         bool valueSet = false;
         foreach (XmlNode xmlAttributeNode in elementNode.Attributes)
         {
            if (xmlAttributeNode.Name.Equals("Name"))
            {
               elementName = xmlAttributeNode.Value;
            }
            else if (xmlAttributeNode.Name.Equals("UserName"))
            {
               elementUserName = xmlAttributeNode.Value;
            }
            else if (xmlAttributeNode.Name.Equals("Value"))
            {
               // XmlConvert reads culture-invariant integer text; text that is not an integer
               // raises FormatException, which Parse catches.
               elementValue = XmlConvert.ToInt32(xmlAttributeNode.Value);
               valueSet = true;
            }
            else if (xmlAttributeNode.Name.Equals("IsUsed"))
            {
               elementIsUsed = XmlConvert.ToBoolean(xmlAttributeNode.Value);
            }
            else
            {
               Trace.WriteLine(string.Format("Unexpected Enumeration Element attribute ({0}) in Enumeration ({1}) in SID file.",
                  xmlAttributeNode.Name, _name), "SID Parser");
            }
         }

         // The fallback runs before the required-attribute check, so a missing Name also leaves
         // UserName null, but the element is then rejected anyway.
         if (elementUserName == null)
         {
            elementUserName = elementName;
         }

         if (elementName == null || !valueSet)
         {
            Trace.WriteLine(string.Format("Missing attribute(s) in Enumeration Element definition in Enumeration ({0}) in SID file.", _name),
               "SID Parser");
            throw new FormatException(string.Format("Missing attribute(s) in Enumeration definition for {0} in SID file.", _name));
         }

         _elements.Add(elementName, new EnumerationElement(elementName, elementValue, elementUserName, elementIsUsed));
      }

      /// <summary>
      /// Rebuilds the element set to match the library enumeration, in its order. An element whose
      /// Name already exists keeps its object, UserName and IsUsed and takes the new value. A new
      /// name becomes a used element with UserName equal to Name, and names absent from the library
      /// are dropped. Returns true when at least one name matched, even if its value did not
      /// change. For example, existing {A=1, B=2 unused} with incoming {B=5, C=6} gives {B=5
      /// unused, C=6 used} and returns true.
      /// </summary>
      public bool Update(Obtanix.Sid.Descriptors.EnumerationDescriptor enumDescriptor)
      {
         bool anyUpdated = false;
         Dictionary<string, EnumerationElement> newEnumSet = new Dictionary<string, EnumerationElement>();

         foreach (Obtanix.Sid.Descriptors.EnumerationDescriptor.EnumerationElement el in enumDescriptor.Elements)
         {
            EnumerationElement matchingEl = null;

            foreach (EnumerationElement mel in this.Elements.Values)
            {
               if (mel.Name.Equals(el.Name))
               {
                  matchingEl = mel;
                  // The existing object is changed in place, so anything else holding it sees the
                  // new value.
                  matchingEl.Value = (int)el.Value;
                  anyUpdated = true;
                  break;
               }
            }

            newEnumSet.Add(el.Name, (matchingEl != null ? matchingEl : new EnumerationElement(el.Name, (int)el.Value, el.Name, true)));
         }

         // The dictionary is replaced rather than cleared, so a dictionary obtained earlier from
         // Elements still holds the previous set of entries.
         this.Elements = newEnumSet;

         return anyUpdated;
      }

      public ParameterName Name
      {
         get
         {
            return _name;
         }
         set
         {
            _name = value;
         }
      }

      public Dictionary<string, EnumerationElement> Elements
      {
         get
         {
            return _elements;
         }

         set
         {
            _elements = value;
         }
      }

      public string ElseText
      {
         get
         {
            return _elseText;
         }

         set
         {
            _elseText = value;
         }
      }

      /// <summary>
      /// Returns the key of the first entry the dictionary enumerates, or null when there are no
      /// elements.
      /// </summary>
      public string DefaultInitialValue
      {
         get
         {
            if (_elements.Count == 0)
            {
               return null;
            }

            Dictionary<string, EnumerationElement>.Enumerator enumerator = _elements.GetEnumerator();
            enumerator.MoveNext();
            return enumerator.Current.Key;
         }
      }
      /// <summary>
      /// Lowest value among used elements, as a constant limit; used values 3, 0 and 7 give "0".
      /// When no element is used, the limit stays at int.MaxValue.
      /// </summary>
      public RangeLimitDescriptor MinimumRangeLimit
      {
         get
         {
            int minValue = int.MaxValue;
            foreach (EnumerationElement el in _elements.Values)
            {
               if (el.IsUsed)
               {
                  minValue = Math.Min(minValue, el.Value);
               }
            }
            return new RangeLimitDescriptor(true, new TextValue(minValue.ToString()), null);
         }
      }

      /// <summary>
      /// Mirror of MinimumRangeLimit: the highest used value, or int.MinValue when no element is
      /// used. Unused elements are ignored, matching the SID output that leaves them out.
      /// </summary>
      public RangeLimitDescriptor MaximumRangeLimit
      {
         get
         {
            int maxValue = int.MinValue;
            foreach (EnumerationElement el in _elements.Values)
            {
               if (el.IsUsed)
               {
                  maxValue = Math.Max(maxValue, el.Value);
               }
            }
            return new RangeLimitDescriptor(true, new TextValue(maxValue.ToString()), null);
         }
      }

      /// <summary>
      /// Equal when the names match and both hold the same element names with equal Name, Value,
      /// UserName and IsUsed; the order of the dictionaries does not matter.
      /// </summary>
      public bool Equals(EnumerationDescriptor other)
      {
         if (!_name.Equals(other._name))
         {
            return false;
         }

         if (_elements.Count != other._elements.Count)
         {
            return false;
         }

         foreach (EnumerationElement myEl in _elements.Values)
         {
            if (!other._elements.ContainsKey(myEl.Name) || (other._elements[myEl.Name] == null) || !other._elements[myEl.Name].Equals(myEl))
            {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Returns a new array, so changing it does not change the enumeration.
      /// </summary>
      public string[] GetNames()
      {
         string[] names = new string[_elements.Count];
         _elements.Keys.CopyTo(names, 0);
         return names;
      }

      /// <summary>
      /// Returns the Name, not the UserName, of the first element with that value. A value no
      /// element has comes back as its decimal text, so 42 gives "42".
      /// </summary>
      public string GetText(int integer)
      {
         foreach (EnumerationElement el in _elements.Values)
         {
            if (integer.Equals(el.Value))
            {
               return el.Name;
            }
         }

         return integer.ToString();
      }

      /// <summary>
      /// Reverse of GetText, matched by element Name with a case-sensitive comparison. A name that
      /// matches no element throws ArgumentException rather than returning a default.
      /// </summary>
      public int GetInteger(string text)
      {
         foreach (EnumerationElement el in _elements.Values)
         {
            if (text.Equals(el.Name))
            {
               return el.Value;
            }
         }
         throw new ArgumentException();
      }

      /// <summary>
      /// When used as a descriptive label, image of the descriptor, this function used to return the
      /// all capitalized, next lines seperated, escaped only version of the enumerated items.  This is
      /// what is expected behavior but could be more usable in troubleshooting to return exactly the name.
      /// </summary>
      /// <returns>An unadulterated string of the name of this enumeration.</returns>
      public override string ToString()
      {
         return Name.EscapedName;
      }

      public void WriteSid(XmlTextWriter fileWriter)
      {
         this.Write(fileWriter, false);
      }

      public void WriteSidSpec(XmlTextWriter fileWriter)
      {
         this.Write(fileWriter, true);
      }

      /// <summary>
      /// Writes one Enumeration element. Spec output keeps every element with Name, UserName and
      /// IsUsed, so ParseElement can read it back. SID output writes only used elements and puts
      /// the UserName in the Name attribute. Value is written in both cases.
      /// </summary>
      private void Write(XmlTextWriter fileWriter, bool isSpecification)
      {
         fileWriter.WriteStartElement("Enumeration");

         fileWriter.WriteAttributeString("Name", _name.DisplayName);

         if (!string.IsNullOrEmpty(_elseText))
         {
            fileWriter.WriteAttributeString("Else", _elseText);
         }

         foreach (EnumerationElement el in _elements.Values)
         {
            if (isSpecification || el.IsUsed)
            {
               fileWriter.WriteStartElement("Element");

               if (isSpecification)
               {
                  fileWriter.WriteAttributeString("Name", el.Name);
                  fileWriter.WriteAttributeString("UserName", el.UserName);
                  fileWriter.WriteAttributeString("IsUsed", XmlConvert.ToString(el.IsUsed));
               }
               else
               {
                  // In the SID file the display name takes the place of the element name.
                  fileWriter.WriteAttributeString("Name", el.UserName);
               }

               fileWriter.WriteAttributeString("Value", el.Value.ToString());

               fileWriter.WriteEndElement();
            }
         }

         fileWriter.WriteEndElement();
      }

      /// <summary>
      /// Enumeration type parameters must all define the map of enumerated mapping of integers to a meaningful string.  Each
      /// mapped integer and string represent an enumeration pair.  In a sense, no special associations have to be made,
      /// or would be supported, for Enumeration parameters beyond the instances of these pairs.
      /// </summary>
      public class EnumerationElement
      {
         private string _name;
         private string _userName;
         private int _value;
         private bool _isUsed;

         public EnumerationElement(string name, int value, string userName, bool isUsed)
         {
            this._name = name;
            this._value = value;
            _userName = userName;
            _isUsed = isUsed;
         }

         /// <summary>
         /// ReadOnly(true) keeps property grids from editing the name, which is the element's key
         /// in the owning dictionary. The setter itself still changes the name without updating
         /// that key.
         /// </summary>
         [Description("The name of the element.")]
         [ReadOnly(true)]
         public string Name
         {
            get
            {
               return _name;
            }

            set
            {
               _name = value;
            }
         }

         [Description("The integer value of the element.")]
         public int Value
         {
            get
            {
               return _value;
            }

            set
            {
               _value = value;
            }
         }

         [Description("The name displayed in the tool for the element.")]
         public string UserName
         {
            get
            {
               return _userName;
            }

            set
            {
               _userName = value;
            }
         }

         [Description("If false, the element will not be included in the sid file.")]
         public bool IsUsed
         {
            get
            {
               return _isUsed;
            }

            set
            {
               _isUsed = value;
            }
         }

         public override string ToString()
         {
            return _name;
         }

         public override int GetHashCode()
         {
            return base.GetHashCode();
         }

         /// <summary>
         /// Compares all four fields, with names and user names compared as case-sensitive strings.
         /// </summary>
         public override bool Equals(object obj)
         {
            EnumerationElement that = obj as EnumerationElement;

            if (that == null)
            {
               return false;
            }

            return (_name.Equals(that._name) && _value == that._value && _userName.Equals(that._userName) && _isUsed == that._isUsed);
         }
      }
   }
}
