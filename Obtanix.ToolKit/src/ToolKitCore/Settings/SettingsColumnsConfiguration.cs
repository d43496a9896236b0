/*
 * Holds the visibility, display position and width of six columns, raising PropertyChanged
 * whenever a public property is set. For JSON, member serialization is opt-in: only the eighteen
 * private fields are written, under the public property names. Reading JSON therefore sets fields
 * without raising events, and any absent key keeps its field default. A SerializationInfo
 * constructor and GetObjectData carry the same fields under the field names instead.
 * UpdateDisplayIndexes turns an ordered list of column names into display indexes through the
 * setters, DisplayIndexesMap reads them back keyed by the same names, and
 * IsDisplayIndexPropertyName lets a listener pick out those changes.
 */
namespace Obtanix.ToolKitCore.Settings
{
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class SettingsColumnsConfiguration
	{
		/// <summary>
		/// Keeps subscribers out of binary serialization. Because the event carries no
		/// JsonProperty, it is also left out of JSON under opt-in serialization.
		/// </summary>
		[field: NonSerialized]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		[JsonProperty(PropertyName = nameof(IdentifierVisible))]
		private bool _identifierVisible = true;

		/// <summary>
		/// Default positions run Identifier 0, Value 1, Units 2, Help 3, ParameterName 4,
		/// DefaultValue 5. Default widths are 180 for most columns, 50 for Help and 110 for
		/// DefaultValue.
		/// </summary>
		[JsonProperty(PropertyName = nameof(IdentifierDisplayIndex))]
		private uint _identifierDisplayIndex = 0;

		[JsonProperty(PropertyName = nameof(IdentifierWidth))]
		private double _identifierWidth = 180.0;

		[JsonProperty(PropertyName = nameof(ValueVisible))]
		private bool _valueVisible = true;

		[JsonProperty(PropertyName = nameof(ValueDisplayIndex))]
		private uint _valueDisplayIndex = 1;

		[JsonProperty(PropertyName = nameof(ValueWidth))]
		private double _valueWidth = 180.0;

		[JsonProperty(PropertyName = nameof(UnitsVisible))]
		private bool _unitsVisible = true;

		[JsonProperty(PropertyName = nameof(UnitsDisplayIndex))]
		private uint _unitsDisplayIndex = 2;

		[JsonProperty(PropertyName = nameof(UnitsWidth))]
		private double _unitsWidth = 180.0;

		[JsonProperty(PropertyName = nameof(HelpVisible))]
		private bool _helpVisible = true;

		[JsonProperty(PropertyName = nameof(HelpDisplayIndex))]
		private uint _helpDisplayIndex = 3;

		[JsonProperty(PropertyName = nameof(HelpWidth))]
		private double _helpWidth = 50.0;

		[JsonProperty(PropertyName = nameof(ParameterNameVisible))]
		private bool _parameterNameVisible = true;

		[JsonProperty(PropertyName = nameof(ParameterNameDisplayIndex))]
		private uint _parameterNameDisplayIndex = 4;

		[JsonProperty(PropertyName = nameof(ParameterNameWidth))]
		private double _parameterNameWidth = 180.0;

		[JsonProperty(PropertyName = nameof(DefaultValueVisible))]
		private bool _defaultValueVisible = true;

		[JsonProperty(PropertyName = nameof(DefaultValueDisplayIndex))]
		private uint _defaultValueDisplayIndex = 5;

		[JsonProperty(PropertyName = nameof(DefaultValueWidth))]
		private double _defaultValueWidth = 110.0;

		/// <summary>
		/// These six names are the keys matched by UpdateDisplayIndexes and used by
		/// DisplayIndexesMap; comparison is ordinal and case-sensitive.
		/// </summary>
		public static readonly string IdentifierColumnName = "Identifier";

		public static readonly string ValueColumnName = "Value";

		public static readonly string UnitsColumnName = "Units";

		public static readonly string HelpColumnName = "Help";

		public static readonly string DefaultValueColumnName = "DefaultValue";

		public static readonly string ParameterNameColumnName = "ParameterName";

		/// <summary>
		/// Json.NET uses this empty constructor, so the field initializers supply the value for any
		/// property missing from the file.
		/// </summary>
		[JsonConstructor]
		public SettingsColumnsConfiguration() { }

		/// <summary>
		/// Copies all eighteen fields directly, so no PropertyChanged is raised, and the copy
		/// starts with no subscribers. A new column field must be added here, in the
		/// SerializationInfo constructor and in GetObjectData.
		/// </summary>
		public SettingsColumnsConfiguration(SettingsColumnsConfiguration other)
		{
			this._identifierVisible = other._identifierVisible;
			this._identifierDisplayIndex = other._identifierDisplayIndex;
			this._identifierWidth = other._identifierWidth;
			this._valueVisible = other._valueVisible;
			this._valueDisplayIndex = other._valueDisplayIndex;
			this._valueWidth = other._valueWidth;
			this._unitsVisible = other._unitsVisible;
			this._unitsDisplayIndex = other._unitsDisplayIndex;
			this._unitsWidth = other._unitsWidth;
			this._helpVisible = other._helpVisible;
			this._helpDisplayIndex = other._helpDisplayIndex;
			this._helpWidth = other._helpWidth;
			this._defaultValueVisible = other._defaultValueVisible;
			this._defaultValueDisplayIndex = other._defaultValueDisplayIndex;
			this._defaultValueWidth = other._defaultValueWidth;
			this._parameterNameVisible = other._parameterNameVisible;
			this._parameterNameDisplayIndex = other._parameterNameDisplayIndex;
			this._parameterNameWidth = other._parameterNameWidth;
		}

		public static SettingsColumnsConfiguration GetDefaultConfiguration()
		{
			return new SettingsColumnsConfiguration();
		}

		/// <summary>
		/// Reads each value under the field's own name, as produced by nameof on the private field
		/// (e.g. "_identifierVisible"). Renaming a field therefore changes the stored key and
		/// breaks data written earlier.
		/// </summary>
		public SettingsColumnsConfiguration(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			this._identifierVisible = info.GetBoolean(nameof(this._identifierVisible));
			this._identifierDisplayIndex = info.GetUInt32(nameof(this._identifierDisplayIndex));
			this._identifierWidth = info.GetDouble(nameof(this._identifierWidth));

			this._valueVisible = info.GetBoolean(nameof(this._valueVisible));
			this._valueDisplayIndex = info.GetUInt32(nameof(this._valueDisplayIndex));
			this._valueWidth = info.GetDouble(nameof(this._valueWidth));

			this._unitsVisible = info.GetBoolean(nameof(this._unitsVisible));
			this._unitsDisplayIndex = info.GetUInt32(nameof(this._unitsDisplayIndex));
			this._unitsWidth = info.GetDouble(nameof(this._unitsWidth));

			this._helpVisible = info.GetBoolean(nameof(this._helpVisible));
			this._helpDisplayIndex = info.GetUInt32(nameof(this._helpDisplayIndex));
			this._helpWidth = info.GetDouble(nameof(this._helpWidth));

			this._defaultValueVisible = info.GetBoolean(nameof(this._defaultValueVisible));
			this._defaultValueDisplayIndex = info.GetUInt32(nameof(this._defaultValueDisplayIndex));
			this._defaultValueWidth = info.GetDouble(nameof(this._defaultValueWidth));

			this._parameterNameVisible = info.GetBoolean(nameof(this._parameterNameVisible));
			this._parameterNameDisplayIndex = info.GetUInt32(nameof(this._parameterNameDisplayIndex));
			this._parameterNameWidth = info.GetDouble(nameof(this._parameterNameWidth));
		}

		/// <summary>
		/// Writes the same eighteen keys the SerializationInfo constructor reads, and the two lists
		/// must stay in step.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue(nameof(this._identifierVisible), this._identifierVisible);
			info.AddValue(nameof(this._identifierDisplayIndex), this._identifierDisplayIndex);
			info.AddValue(nameof(this._identifierWidth), this._identifierWidth);

			info.AddValue(nameof(this._valueVisible), this._valueVisible);
			info.AddValue(nameof(this._valueDisplayIndex), this._valueDisplayIndex);
			info.AddValue(nameof(this._valueWidth), this._valueWidth);

			info.AddValue(nameof(this._unitsVisible), this._unitsVisible);
			info.AddValue(nameof(this._unitsDisplayIndex), this._unitsDisplayIndex);
			info.AddValue(nameof(this._unitsWidth), this._unitsWidth);

			info.AddValue(nameof(this._helpVisible), this._helpVisible);
			info.AddValue(nameof(this._helpDisplayIndex), this._helpDisplayIndex);
			info.AddValue(nameof(this._helpWidth), this._helpWidth);
			
			info.AddValue(nameof(this._defaultValueVisible), this._defaultValueVisible);
			info.AddValue(nameof(this._defaultValueDisplayIndex), this._defaultValueDisplayIndex);
			info.AddValue(nameof(this._defaultValueWidth), this._defaultValueWidth);

			info.AddValue(nameof(this._parameterNameVisible), this._parameterNameVisible);
			info.AddValue(nameof(this._parameterNameDisplayIndex), this._parameterNameDisplayIndex);
			info.AddValue(nameof(this._parameterNameWidth), this._parameterNameWidth);
		}

		/// <summary>
		/// Every field is a value type, so the copy constructor gives a fully independent instance.
		/// </summary>
		public SettingsColumnsConfiguration DeepCopy()
		{
			return new SettingsColumnsConfiguration(this);
		}

		/// <summary>
		/// Every setter below stores the value and then raises PropertyChanged with its property
		/// name, even when the value is unchanged. No setter checks its range, so widths may be
		/// zero or negative and two columns may share a display index.
		/// </summary>
		public bool IdentifierVisible
		{
			get => _identifierVisible;
			set
			{
				_identifierVisible = value;
				SignalPropertyChanged(nameof(IdentifierVisible));
			}
		}

		public uint IdentifierDisplayIndex
		{
			get => _identifierDisplayIndex;
			set
			{
				_identifierDisplayIndex = value;
				SignalPropertyChanged(nameof(IdentifierDisplayIndex));
			}
		}

		public double IdentifierWidth
		{
			get => _identifierWidth;
			set
			{
				_identifierWidth = value;
				SignalPropertyChanged(nameof(IdentifierWidth));
			}
		}

		public bool ValueVisible
		{
			get => _valueVisible;
			set
			{
				_valueVisible = value;
				SignalPropertyChanged(nameof(ValueVisible));
			}
		}

		public uint ValueDisplayIndex
		{
			get => _valueDisplayIndex;
			set
			{
				_valueDisplayIndex = value;
				SignalPropertyChanged(nameof(ValueDisplayIndex));
			}
		}

		public double ValueWidth
		{
			get => _valueWidth;
			set
			{
				_valueWidth = value;
				SignalPropertyChanged(nameof(ValueWidth));
			}
		}

		public bool UnitsVisible
		{
			get => _unitsVisible;
			set
			{
				_unitsVisible = value;
				SignalPropertyChanged(nameof(UnitsVisible));
			}
		}

        public uint UnitsDisplayIndex
        {
            get => _unitsDisplayIndex;
            set
            {
                _unitsDisplayIndex = value;
                SignalPropertyChanged(nameof(UnitsDisplayIndex));
            }
        }

        public double UnitsWidth
        {
            get => _unitsWidth;
            set
            {
                _unitsWidth = value;
                SignalPropertyChanged(nameof(UnitsWidth));
            }
        }

        public bool HelpVisible
        {
            get => _helpVisible;
            set
            {
                _helpVisible = value;
                SignalPropertyChanged(nameof(HelpVisible));
            }
        }

		public uint HelpDisplayIndex
		{
			get => _helpDisplayIndex;
			set
			{
				_helpDisplayIndex = value;
				SignalPropertyChanged(nameof(HelpDisplayIndex));
			}
		}

		public double HelpWidth
		{
			get => _helpWidth;
			set
			{
				_helpWidth = value;
				SignalPropertyChanged(nameof(HelpWidth));
			}
		}

		public bool DefaultValueVisible
		{
			get => _defaultValueVisible;
			set
			{
				_defaultValueVisible = value;
				SignalPropertyChanged(nameof(DefaultValueVisible));
			}
		}

		public uint DefaultValueDisplayIndex
		{
			get => _defaultValueDisplayIndex;
			set
			{
				_defaultValueDisplayIndex = value;
				SignalPropertyChanged(nameof(DefaultValueDisplayIndex));
			}
		}

		public double DefaultValueWidth
		{
			get => _defaultValueWidth;
			set
			{
				_defaultValueWidth = value;
				SignalPropertyChanged(nameof(DefaultValueWidth));
			}
		}

		public bool ParameterNameVisible
		{
			get => _parameterNameVisible;
			set
			{
				_parameterNameVisible = value;
				SignalPropertyChanged(nameof(ParameterNameVisible));
			}
		}

		public uint ParameterNameDisplayIndex
		{
			get => _parameterNameDisplayIndex;
			set
			{
				_parameterNameDisplayIndex = value;
				SignalPropertyChanged(nameof(ParameterNameDisplayIndex));
			}
		}

		public double ParameterNameWidth
		{
			get => _parameterNameWidth;
			set
			{
				_parameterNameWidth = value;
				SignalPropertyChanged(nameof(ParameterNameWidth));
			}
		}

		/// <summary>
		/// The position of a name in the list becomes its display index, and each match raises
		/// PropertyChanged through the setter. Unknown names are skipped but still use up a
		/// position, and columns not listed keep their old index. A repeated name ends with its
		/// last position. For example, ["Value","Identifier","Foo","Help"] sets Value 0, Identifier
		/// 1 and Help 3, leaving Units, ParameterName and DefaultValue unchanged. A null entry
		/// throws on Equals.
		/// </summary>
		public void UpdateDisplayIndexes(List<string> orderedColumnNames)
		{
			for(uint i = 0; i < orderedColumnNames.Count();i++)
			{
				string columnName = orderedColumnNames[(int)i];
				if (columnName.Equals(IdentifierColumnName))
				{
					IdentifierDisplayIndex = i;
					continue;
				}

				if (columnName.Equals(ValueColumnName))
				{
					ValueDisplayIndex = i;
					continue;
				}

                if (columnName.Equals(UnitsColumnName))
                {
                    UnitsDisplayIndex = i;
                    continue;
                }

				if (columnName.Equals(HelpColumnName))
				{
					HelpDisplayIndex = i;
					continue;
				}
			   
				if (columnName.Equals(ParameterNameColumnName))
					{
					ParameterNameDisplayIndex = i;
					continue;
				}

				if (columnName.Equals(DefaultValueColumnName))
				{
					DefaultValueDisplayIndex = i;
					continue;
				}
			}
		}

		/// <summary>
		/// Builds a new dictionary on each read, so changing it does not alter this configuration.
		/// </summary>
		public Dictionary<string, uint> DisplayIndexesMap =>
		new Dictionary<string, uint>
		{
			{IdentifierColumnName, IdentifierDisplayIndex},
			{ValueColumnName, ValueDisplayIndex},
			{UnitsColumnName, UnitsDisplayIndex},
			{HelpColumnName, HelpDisplayIndex},
			{DefaultValueColumnName, DefaultValueDisplayIndex},
			{ParameterNameColumnName, _parameterNameDisplayIndex}
		};

		/// <summary>
		/// Recognises the six names raised by the display-index setters, so a PropertyChanged
		/// handler can tell reordering apart from width or visibility changes. A null argument
		/// throws.
		/// </summary>
		public static bool IsDisplayIndexPropertyName(string propertyName)
		{
			return propertyName.Equals(nameof(IdentifierDisplayIndex))
				|| propertyName.Equals(nameof(ValueDisplayIndex))
				|| propertyName.Equals(nameof(UnitsDisplayIndex))
				|| propertyName.Equals(nameof(HelpDisplayIndex))
				|| propertyName.Equals(nameof(DefaultValueDisplayIndex))
				|| propertyName.Equals(nameof(ParameterNameDisplayIndex));
		}
		
		/// <summary>
		/// With no subscribers the null-conditional call does nothing. The setters pass their names
		/// explicitly rather than relying on CallerMemberName.
		/// </summary>
		protected void SignalPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
