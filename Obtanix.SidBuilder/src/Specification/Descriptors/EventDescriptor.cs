/*
 * Models one event: an integer identifier, an optional description and a value string for each
 * constant attribute, keyed by that attribute's descriptor. The XML constructor collects constant
 * values from the optional Name attribute and from Constant or Constants children. It checks their
 * count against the caller's constant attribute count, then pairs them in order with the constant
 * attributes of the shared attribute list, which it may extend with an "Event" attribute. Editing
 * helpers keep the stored strings in step with attribute type changes, and Clone gives the copy
 * its own map.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.SidBuilder.Specification.Descriptors
{
   /// <summary>
   /// Describes a single event, its identifier, description and the values of its constant attributes.
   /// </summary>
   public sealed class EventDescriptor : ICloneable, IDisposable
   {
      private int _identifier = 0;
      /// <summary>
      /// Value text for each constant attribute; a null value marks an entry that
      /// AddAndIntializeConstantEntry will fill.
      /// </summary>
      private Dictionary<EventConstantAttributeDescriptor, string> _constants = new Dictionary<EventConstantAttributeDescriptor, string>();

      private string _description = null;

      public EventDescriptor()
      {
      }

      /// <summary>
      /// Unknown attributes are only traced, but a missing Identifier or an unknown child element
      /// throws FormatException.
      /// </summary>
      public EventDescriptor(XmlNode eventElement, IList<EventAttributeDescriptor> eventAttributes, int constantAttributesCount)
      {
         XmlNode identifierNode = null;
         string eventName = null;
         foreach (XmlNode eventAttributeNode in eventElement.Attributes)
         {
            if (eventAttributeNode.Name.Equals("Identifier"))
            {
               identifierNode = eventAttributeNode;
            }
            // Event Name is an optional attribute
            else if (eventAttributeNode.Name.Equals("Name"))
            {
               eventName = eventAttributeNode.Value;
            }
            else
            {
               System.Diagnostics.Trace.WriteLine(string.Format("Event element with unexpected attribute ({0})", eventAttributeNode.Name));
            }
         }

         if (identifierNode == null)
         {
            throw new FormatException("Event element is missing required Identifier attribute");
         }

         // XmlConvert reads culture-invariant integer text; an identifier that is not an integer
         // throws FormatException.
         _identifier = XmlConvert.ToInt32(identifierNode.Value);

         List<string> constants = new List<string>();
         // The event name, when present, becomes the first constant value, ahead of any child
         // constants.
         if (eventName != null)
         {
            constants.Add(eventName);
         }

         foreach (XmlNode eventNode in eventElement.ChildNodes)
         {
            if (eventNode.Name.Equals("Constant"))
            {
               constants.Add(eventNode.InnerText);
            }
            else if (eventNode.Name.Equals("Constants"))
            {
               // Constants holds space-separated values; consecutive spaces yield empty strings,
               // which also count as values.
               constants.AddRange(eventNode.InnerText.Split(new char[] { ' ' }));
            }
            else if (eventNode.Name.Equals("Description"))
            {
               _description = eventNode.InnerText;
            }
            else
            {
               throw new FormatException(string.Format("Unsupported Element ({0}) in Event ({1})", eventNode.Name, _identifier));
            }
         }
         // Take two constant attributes and XML with Name="Start" plus two constants: that gives
         // three values. An "Event" string attribute is then inserted at the front of the caller's
         // list and receives "Start". Without a Name, the value count must equal
         // constantAttributesCount exactly.
         if (constants.Count == (constantAttributesCount + 1) && eventName != null)
         {
            // Event Attribute Definitions has not been updated to use new Event Status with an actual "Name" constant
            // Insert a string constant called Event to represent the current name of the event
            eventAttributes.Insert(0, new EventConstantAttributeDescriptor(new StringDescriptor(System.Text.Encoding.UTF8, int.MaxValue), "Event"));
         }
         else if (constants.Count != constantAttributesCount)
         {
            throw new FormatException(string.Format("Incorrect Constants count in Event ({0})", this.Identifier));
         }

         // Order Event Constants to match constant order in the Event Attributes list.
         foreach (EventAttributeDescriptor ead in eventAttributes)
         {
            // Values are taken from the front, so the n-th constant attribute in list order gets
            // the n-th value, and variable attributes take none.
            if (ead.IsConstant)
            {
               _constants.Add((EventConstantAttributeDescriptor)ead, constants[0]);
               constants.RemoveAt(0);
            }
         }
      }

      /// <summary>
      /// Only empties the constants map; the attribute descriptors themselves are left untouched.
      /// </summary>
      public void Dispose()
      {
         _constants.Clear();
      }

      [Description("The value that will uniquly identify this event.")]
      public int Identifier
      {
         get
         {
            return _identifier;
         }

         set
         {
            _identifier = value;
         }
      }

      public string Description
      {
         get
         {
            return _description;
         }

         set
         {
            _description = value;
         }
      }

      [Editor(typeof(EventStatusDefinition.EventStatusConstantSelector), typeof(UITypeEditor))]
      [Description("The list of constants that are attached to this event.  The constant list "
         + "must match the number and data type of the constant attributes defined in the attributes list.")]
      public Dictionary<EventConstantAttributeDescriptor, string> Constants
      {
         get
         {
            return _constants;
         }
         set
         {
            // A null assignment is ignored, so Constants never becomes null.
            if (value != null)
            {
               _constants = value;
            }
         }
      }

      public override string ToString()
      {
         return "Event " + Identifier.ToString();
      }

      /// <summary>
      /// Used after an attribute's data type changes: the stored text is reformatted through
      /// GetDataTypeValue, so "true" becomes "1" for an integer type. An attribute with no entry is
      /// left alone.
      /// </summary>
      public void ChangeConstantEntryType(EventConstantAttributeDescriptor attributeDescriptor)
      {
         if (_constants.ContainsKey(attributeDescriptor))
         {
            _constants[attributeDescriptor] = attributeDescriptor.GetDataTypeValue(_constants[attributeDescriptor]);
         }
      }

      /// <summary>
      /// Adds a missing attribute with its initial value, or fills an existing entry whose value is
      /// null; a non-null value is kept.
      /// </summary>
      public void AddAndIntializeConstantEntry(EventConstantAttributeDescriptor attributeDescriptor)
      {
         if (!_constants.ContainsKey(attributeDescriptor))
         {
            _constants.Add(attributeDescriptor, attributeDescriptor.GetInitialValue());
         }
         else
         {
            if (_constants[attributeDescriptor] == null)
            {
               _constants[attributeDescriptor] = attributeDescriptor.GetInitialValue();
            }
         }
      }

      /// <summary>
      /// Equal when both maps have the same keys with equal value strings, and the identifiers and
      /// descriptions match.
      /// </summary>
      public override bool Equals(object obj)
      {
         EventDescriptor that = obj as EventDescriptor;

         if (that == null)
         {
            return false;
         }

         if (_constants.Count != that._constants.Count)
         {
            return false;
         }

         foreach (KeyValuePair<EventConstantAttributeDescriptor, string> pair in _constants)
         {
            if (!that._constants.ContainsKey(pair.Key))
            {
               return false;
            }

            if (pair.Value != that._constants[pair.Key])
            {
               return false;
            }
         }

         if (Identifier != that.Identifier)
         {
            return false;
         }
         return String.Equals(Description, that.Description);
      }

      public override int GetHashCode()
      {
         return base.GetHashCode();
      }

      /// <summary>
      /// Provides quick instancing of a copy of this object.  Saves considerable amount of coding effort
      /// where copies of this instance would have otherwise been required.
      /// </summary>
      /// <returns>A copy of this Event Descriptor with its own constants dictionary.</returns>
      public object Clone()
      {
         // The new dictionary holds the same key descriptors and value strings. Adding or removing
         // entries on the copy leaves this instance alone, but changes made to a shared descriptor
         // object show in both.
         return new EventDescriptor()
         {
            _description = this._description,
            _constants = new Dictionary<EventConstantAttributeDescriptor, string>(this._constants),
            _identifier = this._identifier
         };
      }
   }
}
