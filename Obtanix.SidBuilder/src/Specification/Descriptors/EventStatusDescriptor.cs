/*
 * Builds an editable event-status description from an XML element or from an
 * Obtanix.Sid.Descriptors.EventStatusDescriptor, and exposes its parameter names, command names,
 * security levels, description, attributes and events to a property grid. Parsing runs
 * ParseAttributes on the element's XML attributes and then ParseSubElements on its children.
 * ParseSubElements gathers Attribute and Event elements into local lists and throws
 * FormatException when required parts are missing. The static Parse catches that exception, so a
 * malformed element adds nothing to the dictionary. The IEventStatusDetail members pass
 * constant-attribute changes on to the events in the current event list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using System.Diagnostics;

using Obtanix.SidBuilder.EventStatusDefinition;

using SidParameterName = Obtanix.Sid.Descriptors.ParameterName;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
	#region EventStatusDescriptor

	public sealed class EventStatusDescriptor : IEventStatusDetail, IDisposable
	{
		#region Static Methods

		/// <summary>
		/// Delegates with an empty prefix, so the parsed name is used unprefixed.
		/// </summary>
		public static void Parse(int schemaVersion, XmlNode eventStatusNode,
			IDictionary eventStatusDescriptors)
		{
			EventStatusDescriptor.Parse(schemaVersion, eventStatusNode,
				eventStatusDescriptors, string.Empty);
		}

		/// <summary>
		/// The descriptor is keyed by its Name. A FormatException from the constructor is
		/// swallowed, so the element is skipped. Any other exception propagates, including one from
		/// Add when the name is already present.
		/// </summary>
		public static void Parse(int schemaVersion, XmlNode eventStatusNode,
			IDictionary eventStatusDescriptors, string namePrefix)
		{
			try
			{
				EventStatusDescriptor eventStatusDescriptor = new EventStatusDescriptor(schemaVersion,
					eventStatusNode, namePrefix);

				eventStatusDescriptors.Add(eventStatusDescriptor.Name,
					eventStatusDescriptor);
			}
			catch (FormatException)
			{
				// discard the unparsable parameter
			}
		}

		#endregion

		#region Constructors

		EventStatusDescriptor ()
		{
		}

		/// <summary>
		/// Only the name is set; both lists start empty and the state parameter name stays null.
		/// </summary>
		public EventStatusDescriptor(string name)
		{
			this._name = new SidParameterName(name);
		}

		/// <summary>
		/// Copies the name and turns the source attributes into variable attributes; events,
		/// parameter names, command names and security levels keep their defaults.
		/// </summary>
		public EventStatusDescriptor(Obtanix.Sid.Descriptors.EventStatusDescriptor
			eventStatusDescriptor)
		{
			this._name = eventStatusDescriptor.Name;

			bool dontCloneFirstConstant = true;   // Exactly one Const attrib is present
			foreach (Obtanix.Sid.Descriptors.EventStatusDescriptor.AttributeDescriptor attrib
				in eventStatusDescriptor.Attributes)
			{
				// The first enumerated attribute is skipped whatever its kind, and every later one
				// becomes a variable attribute with the same data type and name.
				if (dontCloneFirstConstant)
				{
					dontCloneFirstConstant = false;
				}
				else
				{
					EventVariableAttributeDescriptor newVarAttr = new EventVariableAttributeDescriptor(
						attrib.DataTypeDescriptor, attrib.Name);
					this._attributes.Add(newVarAttr);
				}
			}
		}

		/// <summary>
		/// The schema version is stored before parsing because ParseAttributeElement hands it to
		/// each DataTypeParser it creates.
		/// </summary>
		public EventStatusDescriptor(int schemaVersion, XmlNode eventStatusNode, string namePrefix)
		{
			this._schemaVersion = schemaVersion;
			try
			{
				this.ParseAttributes(eventStatusNode, namePrefix);
				this.ParseSubElements(eventStatusNode);
			}
			catch (FormatException e)
			{
				// If the Name attribute was missing, _name is still null here, so the traced
				// message carries no name.
				this.Trace(e.Message);

				// Ok, so you want the choice to be able to catch a FormatException
				// and ignore it.  In that case just return from the constructor.
				// If you don't want to bail, you can choose to catch it somewhere up the 
				// call stack.  Only catch it when you plan on handling it, however.
				// Otherwise re-throw the exception.
				throw e;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Each attribute and event is disposed first, and the lists are cleared only afterwards,
		/// because changing a list during its foreach would throw.
		/// </summary>
		public void Dispose()
		{
			foreach (EventAttributeDescriptor attrib in this._attributes)
			{
				attrib.Dispose();
			}

			foreach (EventDescriptor eventDescriptor in this._events)
			{
				eventDescriptor.Dispose();
			}

			this._attributes.Clear();
			this._events.Clear();
		}

		#endregion

		#region Public Properties

		[Category("Event Monitoring Parameters"),
		DisplayName("Occurred Events Array"),
		ReadOnly(true)]
		public SidParameterName Name
		{
			get
			{
				return (this._name);
			}
		}

		/// <summary>
		/// ParseSubElements requires this name for a parsed descriptor, but the setter accepts any
		/// value, null included.
		/// </summary>
		[Category("Event Monitoring Parameters"),
		Editor(typeof(ParameterNameEditor<Int32ParameterDescriptorFilter>), typeof(UITypeEditor)),
		DisplayName("State"),
		Description("A parameter that changes value when the events are updated on the device and triggers a read " +
			"of the OccurredEvents parameter.")]
		public Obtanix.Sid.Descriptors.ParameterName StateCommunicationParameterName
		{
			get
			{
				return (this._stateCommParameterName);
			}
			set
			{
				this._stateCommParameterName = value;
			}
		}

		[Category("Command Parameters"),
		Editor(typeof(ParameterNameEditor<BooleanParameterDescriptorFilter>), typeof(UITypeEditor)),
		DisplayName("Invoke"),
		Description("The parameter used to invoke the command and to indicate command status.")]
		public Obtanix.Sid.Descriptors.ParameterName InvokeCommuncationParameterName
		{
			get
			{
				return (this._invokeCommParameterName);
			}
			set
			{
				this._invokeCommParameterName = value;
			}
		}

		[Category("Command Parameters"),
		Editor(typeof(ParameterNameEditor<SignedInt32ParameterDescriptorFilter>), typeof(UITypeEditor)),
		DisplayName("Selector"),
		Description("The parameter that selects which events the command is applied to.")]
		public Obtanix.Sid.Descriptors.ParameterName SelectorCommuncationParameterName
		{
			get
			{
				return (this._selectorCommParameterName);
			}
			set
			{
				this._selectorCommParameterName = value;
			}
		}


		/// <summary>
		/// Defaults to string.Empty unless the element carries a CommandName attribute.
		/// </summary>
		[Category("Command Names"), 
		DisplayName("Selected Events"),
		Description("The name for the command when applied to selected events.")]
		public string CommandName
		{
			get
			{
				return (this._commandName);
			}
			set
			{
				this._commandName = value;
			}
		}

		[Category("Command Names"), 
		DisplayName("All Events"),
		Description("The name for the command when applied to all events.")]
		public string CommandAllName
		{
			get
			{
				return (this._commandAllName);
			}
			set
			{
				this._commandAllName = value;
			}
		}


		/// <summary>
		/// ParseSecurityElement keeps the write level at or above the read level; these setters do
		/// not enforce that.
		/// </summary>
		[Category("Security"),
		Description("The minimum security level required to read this item's value."),
		DisplayName("Read Security Level"),
		DefaultValue(0)]
		public int ReadSecurityLevel
		{
			get
			{
				return (this._readSecurityLevel);
			}
			set
			{
				this._readSecurityLevel = value;
			}
		}
		[Category("Security"),
		Description("The minimum security level required to invoke the command."),
		DisplayName("Write Security Level"),
		DefaultValue(0)]
		public int WriteSecurityLevel
		{
			get
			{
				return (this._writeSecurityLevel);
			}
			set
			{
				this._writeSecurityLevel = value;
			}
		}


		[Category("Display")]
		public string Description
		{
			get
			{
				return (this._description);
			}
			set
			{
				this._description = value;
			}
		}

		/// <summary>
		/// The setter replaces the list reference, and Dispose and the IEventStatusDetail members
		/// then work on the new list.
		/// </summary>
		[Category("Event Data"),
		Editor(typeof(EventAttributeDescriptorListSelector), typeof(UITypeEditor)),
		DisplayName("Attributes"),
		Description("List of the attributes defined for this Event Status.  This list contains " +
			"both variable and constant attributes.  Only constant attributes can be modified.")]
		public List<EventAttributeDescriptor> Attributes
		{
			get
			{
				return (this._attributes);
			}
			set
			{
				this._attributes = value;
			}
		}

		[Category("Event Data"),
		Editor(typeof(EventDescriptorListSelector), typeof(UITypeEditor)),
		DisplayName("Events"),
		Description("List of the events that are defined for this Event Status.")]
		public List<EventDescriptor> Events
		{
			get
			{
				return (this._events);
			}
			set
			{
				this._events = value;
			}
		}

		#endregion

		#region Overriden Methods
		/// <summary>
		/// All fields except the schema version are compared. Attributes and events are compared in
		/// order with each element's Equals, so the same events in a different order make two
		/// descriptors unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;
			EventStatusDescriptor data = obj as EventStatusDescriptor;
			if (data != null)
			{
				return
					(object.Equals(this._name, data._name)) &&
					(object.Equals(this._stateCommParameterName, data._stateCommParameterName)) &&
					(object.Equals(this._invokeCommParameterName, data._invokeCommParameterName)) &&
					(object.Equals(this._selectorCommParameterName, data._selectorCommParameterName)) &&
					(this._readSecurityLevel == data._readSecurityLevel) &&
					(this._writeSecurityLevel == data._writeSecurityLevel) &&
					string.Equals(this._description, data._description) &&
					string.Equals(this._commandName, data._commandName) &&
					string.Equals(this._commandAllName, data._commandAllName) &&
					ArrayEquals(Attributes.ToArray(), data.Attributes.ToArray()) &&
					ArrayEquals(Events.ToArray(), data.Events.ToArray())
					;
			}

			return false;
		}

		/// <summary>
		/// Hashes only the name, which Equals also compares, so equal descriptors hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return this._name.GetHashCode();
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// ParseSubElements passes this count to each EventDescriptor while parsing, so it covers
		/// only the Attribute elements read before that Event.
		/// </summary>
		public int GetConstantAttributeCount()
		{
			int constAttribCount = 0;

			foreach (EventAttributeDescriptor attribute in this._attributes)
			{
				if (attribute.IsConstant)
				{
					constAttribCount++;
				}
			}

			return constAttribCount;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Name is the only required XML attribute. CommandName and CommandAllName are optional,
		/// and any other attribute is only traced.
		/// </summary>
		void ParseAttributes(XmlNode eventStatusNode, string namePrefix)
		{
			XmlNode idAttrib = null;
			XmlNode commandNameAttrib = null;
			XmlNode commandNameAllAttrib = null;

			foreach (System.Xml.XmlNode attrib in eventStatusNode.Attributes)
			{
				if (attrib.Name.Equals("Name"))
				{
					idAttrib = attrib;
				}
				else if (attrib.Name.Equals("CommandName"))
				{
					commandNameAttrib = attrib;
				}
				else if (attrib.Name.Equals("CommandAllName"))
				{
					commandNameAllAttrib = attrib;
				}
				else
				{
					this.Trace(string.Format("Unexpected attribute ({0})",
						attrib.Name));
				}
			}

			if (idAttrib == null)
			{
				throw new FormatException("Missing attributes");
			}

			string name = idAttrib.Value;

			// Dots in the element's name are doubled, but the prefix is not. For example,
			// "Pump.Alarm" with prefix "Dev." becomes "Dev.Pump..Alarm".
			name = name.Replace(".", "..");

			this._name = new SidParameterName(namePrefix + name);

			if (commandNameAttrib != null)
			{
				this._commandName = commandNameAttrib.Value;
			}

			if (commandNameAllAttrib != null)
			{
				this._commandAllName = commandNameAllAttrib.Value;
			}
		}

		/// <summary>
		/// Children are handled in document order. A later Description or communication-properties
		/// element overwrites an earlier one.
		/// </summary>
		void ParseSubElements(XmlNode eventStatusNode)
		{
			// Because we want to preserve old behavior (if the file is malformed we want to skip the entire Event element), we will
			// parse the data into temporary containers and then assign it to the actual container on the current object only when
			// the parsing is complete.  This will require us to store eventsList and attributesList locally and after the parsing
			// is complete, to assign it to this.Events and this.Attributes respctively.
			List<EventDescriptor> eventsList = new List<EventDescriptor>();
			List<EventAttributeDescriptor> attributesList = new List<EventAttributeDescriptor>();

			foreach (System.Xml.XmlNode node in eventStatusNode.ChildNodes)
			{
				if (node.Name.Equals("Attribute"))
				{
					this.ParseAttributeElement(node, attributesList);
				}
				else if (node.Name.Equals("Event"))
				{
					// This is the same list instance as attributesList. Attribute elements that
					// follow this Event are therefore appended to _attributes too.
					this._attributes = attributesList;	// we need attributes to determine sparsity

					// The event receives the attribute list and the constant count as they stand
					// at this point. For example, const Attribute, Event, const Attribute gives
					// the event a count of 1, although the list later holds two constants.
					eventsList.Add(new EventDescriptor(node, this._attributes, this.GetConstantAttributeCount()));
				}
				else if (node.Name.Equals("Security"))
				{
					this.ParseSecurityElement(node);
				}
				else if (node.Name.Equals("Description"))
				{
					this._description = node.InnerText;
				}
				else if (node.Name.Equals("StateCommunicationProperties"))
				{
					// A missing or empty ParameterName yields null, which then fails the check
					// after the loop.
					this._stateCommParameterName = this.ParseCommunicationParameters(node);
				}
				else if (node.Name.Equals("CommandCommunicationProperties"))
				{
					this._invokeCommParameterName = this.ParseCommunicationParameters(node);
				}
				else if (node.Name.Equals("SelectorCommunicationProperties"))
				{
					this._selectorCommParameterName = this.ParseCommunicationParameters(node);
				}
				else
				{
					this.Trace(string.Format("Unsupported Element ({0})", node.Name));
				}
			}

			// At least one Event and one Attribute element are required. An Attribute-only element
			// leaves _attributes untouched because no Event reassigned it.
			if (eventsList.Count < 1 || attributesList.Count < 1)
			{
				throw new FormatException("Missing Event/Attribute elements");
			}

			if (this._stateCommParameterName == null)
			{
				throw new FormatException("Missing StateCommunicationProperties element");
			}

			// set the actual containers for events
			this.Events = eventsList;
		}

		/// <summary>
		/// Returns null when there is no ParameterName attribute or its value is empty; other
		/// attributes are ignored without a trace.
		/// </summary>
		SidParameterName ParseCommunicationParameters(XmlNode communicationParameterElement)
		{
			string parameterName = null;
			foreach (System.Xml.XmlNode attrib in communicationParameterElement.Attributes)
			{
				if (attrib.Name.Equals("ParameterName"))
				{
					parameterName = attrib.Value;
				}
			}

			return string.IsNullOrEmpty(parameterName)
				? null
				: new SidParameterName(parameterName);
		}

		/// <summary>
		/// The first child node must be the data type. Later children are checked only for
		/// Description, and anything else is traced. The result is appended to the given list, so
		/// attribute order follows the document.
		/// </summary>
		void ParseAttributeElement(XmlNode attributeElement, IList attributes)
		{
			XmlNode nameAttrib = null;
			XmlNode isConstAttrib = null;

			foreach (System.Xml.XmlNode attrib in attributeElement.Attributes)
			{
				if (attrib.Name.Equals("Name"))
				{
					nameAttrib = attrib;
				}
				else if (attrib.Name.Equals("IsConst"))
				{
					isConstAttrib = attrib;
				}
				else
				{
					this.Trace(string.Format("Unexpected attribute ({0}) in Attribute",
						attrib.Name));
				}
			}

			if (nameAttrib == null || isConstAttrib == null)
			{
				throw new FormatException("Missing attributes in Attribute");
			}

			if (attributeElement.ChildNodes.Count < 1)
			{
				throw new FormatException(string.Format("Missing data type element in Attribute ({0})",
					nameAttrib.Value));
			}

			// A new parser with an empty table is created for each Attribute, so nothing it
			// records carries over to the next one.
			DataTypeParser parser = new DataTypeParser(this._schemaVersion, new Hashtable());
			Obtanix.Sid.Descriptors.IDataTypeDescriptor dataTypeDescriptor = parser.ParseDataType(
				attributeElement.FirstChild, null);

			// A null data type is turned into a FormatException, which aborts the whole
			// event-status element.
			if (dataTypeDescriptor == null)
			{
				throw new FormatException(string.Format("Invalid data type ({0}) in Attribute ({1})",
					attributeElement.FirstChild.Name, nameAttrib.Value));
			}

			string description = null;
			foreach (System.Xml.XmlNode node in attributeElement.ChildNodes)
			{
				// The first child is skipped here because it was already parsed as the data type.
				if (node != attributeElement.FirstChild)
				{
					if (node.Name.Equals("Description"))
					{
						description = node.InnerText;
					}
					else
					{
						this.Trace(string.Format("Unsupported Element ({0}) in Attribute ({1})",
							node.Name, nameAttrib.Value));
					}
				}
			}

			// Lowercasing lets "True" and "FALSE" pass XmlConvert.ToBoolean, which accepts true,
			// false, 1 and 0. Any other value throws FormatException and aborts the element.
			bool isConst = XmlConvert.ToBoolean(isConstAttrib.Value.ToLower());

			EventAttributeDescriptor attribDescriptor = null;

			if (isConst)
			{
				attribDescriptor = new EventConstantAttributeDescriptor(dataTypeDescriptor,
					nameAttrib.Value);
			}
			else
			{
				attribDescriptor = new EventVariableAttributeDescriptor(dataTypeDescriptor,
					nameAttrib.Value);
			}

			// An empty Description element leaves the attribute's default description in place.
			if (!string.IsNullOrEmpty(description))
			{
				attribDescriptor.Description = description;
			}

			attributes.Add(attribDescriptor);
		}

		/// <summary>
		/// A missing Level gives 0, and a non-integer Level throws FormatException, aborting the
		/// element. The write level never drops below the read level. For example, Write 1 then
		/// Read 3 gives read 3 and write max(3,1)=3, and Read 3 then Write 2 gives write
		/// max(3,2)=3. An unknown operation is only traced and its level is dropped.
		/// </summary>
		private void ParseSecurityElement(XmlNode securityNode)
		{
			string operation = string.Empty;
			var level = 0;

			foreach (System.Xml.XmlNode attrib in securityNode.Attributes)
			{
				if (attrib.Name.Equals("Operation"))
				{
					operation = attrib.Value;
				}
				else if (attrib.Name.Equals("Level"))
				{
					level = XmlConvert.ToInt32(attrib.Value);
				}
				else
				{
					this.Trace(string.Format("Unexpected security attribute ({0})",
						attrib.Name));
				}
			}

			if (operation.Equals("Read"))
			{
				this._readSecurityLevel = level;
				this._writeSecurityLevel = Math.Max(this._readSecurityLevel, this._writeSecurityLevel);
			}
			else if (operation.Equals("Write"))
			{
				this._writeSecurityLevel = Math.Max(this._readSecurityLevel, level);
			}
			else
			{
				this.Trace(string.Format("Unsupported Security Operation ({0})", operation));
			}
		}

		/// <summary>
		/// Writes to System.Diagnostics.Trace under the "SID Parser" category and includes the
		/// current name.
		/// </summary>
		private void Trace(string message)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("{0} in EventStatus ({1}) in SID file.",
				message, this._name), "SID Parser");
		}

		/// <summary>
		/// Arrays are equal when both are the same reference, or when they share type, length and
		/// rank and each pair of elements is equal under object.Equals. Equals passes only
		/// List.ToArray results, which are one-dimensional.
		/// </summary>
		bool ArrayEquals(Array a1, Array a2)
		{
			if(object.ReferenceEquals(a1, a2)) return true;
				
			if (a1==null || a2==null) return false;

			if (a1.GetType() != a2.GetType()) return false;

			if (a1.Length != a2.Length) return false;
			if (a1.Rank != a2.Rank) return false;

			if(a1.Rank != 1) throw(new ArgumentException("can't compare multidimensional arrays"));

			for(int i = 0; i < a1.Length; i++)
			{
				if(!object.Equals(a1.GetValue(i), a2.GetValue(i))) return false;
			}
			return true; 
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// This name is the dictionary key used by Parse and the only input to GetHashCode.
		/// </summary>
		private SidParameterName _name;
		private SidParameterName _stateCommParameterName;
		private SidParameterName _invokeCommParameterName;
		private SidParameterName _selectorCommParameterName;
		private string _commandName = string.Empty;
		private string _commandAllName = string.Empty;
		/// <summary>
		/// ParseSubElements replaces this list with the one it builds.
		/// </summary>
		private List<EventAttributeDescriptor> _attributes = new List<EventAttributeDescriptor>();
		private List<EventDescriptor> _events = new List<EventDescriptor>();
		private int _readSecurityLevel;
		private int _writeSecurityLevel;
		private string _description;

		/// <summary>
		/// Set only by the XML constructor; other constructors leave it 0.
		/// </summary>
		private int _schemaVersion = 0;

		#endregion
		#region "IEventStatusDetail implementation"
		/// <summary>
		/// A new list is built on each read. Each attribute reporting IsConstant is cast to
		/// EventConstantAttributeDescriptor, so such an attribute must be of that type or the cast
		/// throws.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public List<EventConstantAttributeDescriptor> GetConstantAttributes
		{
			get
			{
				List<EventConstantAttributeDescriptor> constantAttributeList = new List<EventConstantAttributeDescriptor>();
				foreach (EventAttributeDescriptor attributDescriptor in _attributes)
				{
					if (attributDescriptor.IsConstant)
					{
						constantAttributeList.Add((EventConstantAttributeDescriptor)attributDescriptor);
					}
				}
				return constantAttributeList;
			}
		}
		public void ChangeConstantEntryType(EventConstantAttributeDescriptor attributeDescriptor)
		{
			foreach (EventDescriptor eventDescriptor in _events)
			{
				eventDescriptor.ChangeConstantEntryType(attributeDescriptor);
			}
		}
		/// <summary>
		/// The attribute is removed from each event's Constants only; it stays in Attributes.
		/// </summary>
		public void RemoveConstantEntry(EventConstantAttributeDescriptor attributeDescriptor)
		{
			foreach (EventDescriptor eventDescriptor in _events)
			{
				eventDescriptor.Constants.Remove(attributeDescriptor);
			}
		}
		/// <summary>
		/// Gives a single event, typically a new one, one initialized entry for each current
		/// constant attribute.
		/// </summary>
		public void AddChangeConstantEntry(EventDescriptor eventDescriptor)
		{
			foreach (EventConstantAttributeDescriptor constAttribute in this.GetConstantAttributes)
			{
				eventDescriptor.AddAndIntializeConstantEntry(constAttribute);
			}
		}
		/// <summary>
		/// Adds the new constant to every event already in the list.
		/// </summary>
		public void AddChangeConstantEntry(EventConstantAttributeDescriptor attributeDesciptor)
		{
			foreach (EventDescriptor eventDescriptor in _events)
			{
				eventDescriptor.AddAndIntializeConstantEntry(attributeDesciptor);
			}
		}
		#endregion
	}
	#endregion
}
