/*
 * Holds the layout of the seven data grid columns (identifier, value, units, description, help,
 * parameter name and default value), giving each a visibility flag, a display position and a
 * width. Every setter raises PropertyChanged with its own name, and Update copies another
 * configuration in through those setters, so listeners hear only the values that differ. The state
 * is stored by JSON, through private fields tagged with the public property names, and by binary
 * serialization, keyed by field names; the binary reader accepts data lacking the default value
 * column entries. IsValid checks that the seven display positions are distinct and that none
 * equals seven.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// OptIn means only the fields marked JsonProperty below are written, so the event and the
	/// public properties are not stored a second time.
	/// </summary>
	[Serializable, JsonObject(MemberSerialization.OptIn)]
	public class DataGridColumnsConfiguration : INotifyPropertyChanged, ISerializable
	{
		#region ColumnsPorperties

		/// <summary>
		/// Defaults place the columns at positions 0 to 6 in the order declared here, with widths
		/// of 180 except help at 50 and default value at 105.
		/// </summary>
		[JsonProperty(PropertyName = nameof(IdentifierVisible))]
		private bool _identifierVisible = true;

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

		[JsonProperty(PropertyName = nameof(DescriptionVisible))]
		private bool _descriptionVisible = true;

		[JsonProperty(PropertyName = nameof(DescriptionDisplayIndex))]
		private uint _descriptionDisplayIndex = 3;

		[JsonProperty(PropertyName = nameof(DescriptionWidth))]
		private double _descriptionWidth = 180.0;

		[JsonProperty(PropertyName = nameof(HelpVisible))]
		private bool _helpVisible = true;

		[JsonProperty(PropertyName = nameof(HelpDisplayIndex))]
		private uint _helpDisplayIndex = 4;

		[JsonProperty(PropertyName = nameof(HelpWidth))]
		private double _helpWidth = 50.0;

		[JsonProperty(PropertyName = nameof(ParameterNameVisible))]
		private bool _parameterNameVisible = true;

		[JsonProperty(PropertyName = nameof(ParameterNameDisplayIndex))]
		private uint _parameterNameDisplayIndex = 5;

		[JsonProperty(PropertyName = nameof(ParameterNameWidth))]
		private double _parameterNameWidth = 180.0;

		[JsonProperty(PropertyName = nameof(DefaultValueVisible))]
		private bool _defaultValueVisible = true;

		[JsonProperty(PropertyName = nameof(DefaultValueDisplayIndex))]
		private uint _defaultValueDisplayIndex = 6;

		[JsonProperty(PropertyName = nameof(DefaultValueWidth))]
		private double _defaultValueWidth = 105.0;


		/// <summary>
		/// Used by JSON, which then fills the tagged fields; anything absent from the input keeps
		/// its initializer.
		/// </summary>
		[JsonConstructor]
		public DataGridColumnsConfiguration() { }

		public DataGridColumnsConfiguration(DataGridColumnsConfiguration other)
		{
			// Copies field by field without raising PropertyChanged, and the new object starts
			// with no subscribers.
			_identifierVisible = other._identifierVisible;
			_identifierDisplayIndex = other._identifierDisplayIndex;
			_identifierWidth = other._identifierWidth;
			_valueVisible = other._valueVisible;
			_valueDisplayIndex = other._valueDisplayIndex;
			_valueWidth = other._valueWidth;
			_unitsVisible = other._unitsVisible;
			_unitsDisplayIndex = other._unitsDisplayIndex;
			_unitsWidth = other._unitsWidth;
			_descriptionVisible = other._descriptionVisible;
			_descriptionDisplayIndex = other._descriptionDisplayIndex;
			_descriptionWidth = other._descriptionWidth;
			_helpVisible = other._helpVisible;
			_helpDisplayIndex = other._helpDisplayIndex;
			_helpWidth = other._helpWidth;
			_parameterNameVisible = other._parameterNameVisible;
			_parameterNameDisplayIndex = other._parameterNameDisplayIndex;
			_parameterNameWidth = other._parameterNameWidth;
			_defaultValueVisible = other._defaultValueVisible;
			_defaultValueDisplayIndex = other._defaultValueDisplayIndex;
			_defaultValueWidth = other._defaultValueWidth;
		}

		/// <summary>
		/// Keys are the field names written by GetObjectData; the first eighteen values must all be
		/// present, or the Get calls throw.
		/// </summary>
		public DataGridColumnsConfiguration(SerializationInfo info, StreamingContext context)
		{
			_identifierVisible = info.GetBoolean(nameof(_identifierVisible));
			_identifierDisplayIndex = info.GetUInt32(nameof(_identifierDisplayIndex));
			_identifierWidth = info.GetDouble(nameof(_identifierWidth));
			_valueVisible = info.GetBoolean(nameof(_valueVisible));
			_valueDisplayIndex = info.GetUInt32(nameof(_valueDisplayIndex));
			_valueWidth = info.GetDouble(nameof(_valueWidth));
			_unitsVisible = info.GetBoolean(nameof(_unitsVisible));
			_unitsDisplayIndex = info.GetUInt32(nameof(_unitsDisplayIndex));
			_unitsWidth = info.GetDouble(nameof(_unitsWidth));
			_descriptionVisible = info.GetBoolean(nameof(_descriptionVisible));
			_descriptionDisplayIndex = info.GetUInt32(nameof(_descriptionDisplayIndex));
			_descriptionWidth = info.GetDouble(nameof(_descriptionWidth));
			_helpVisible = info.GetBoolean(nameof(_helpVisible));
			_helpDisplayIndex = info.GetUInt32(nameof(_helpDisplayIndex));
			_helpWidth = info.GetDouble(nameof(_helpWidth));
			_parameterNameVisible = info.GetBoolean(nameof(_parameterNameVisible));
			_parameterNameDisplayIndex = info.GetUInt32(nameof(_parameterNameDisplayIndex));
			_parameterNameWidth = info.GetDouble(nameof(_parameterNameWidth));
			// Under a tool kit document context, the default value column is hidden, and its
			// position and width keep their initializers of 6 and 105 whatever the stream holds.
			if (context.Context is ToolKitDocumentSerializationContext)
			{
				_defaultValueVisible = false;
				return;
			}
			// Outside that context, the three default value entries are optional: a missing
			// visibility means hidden, while a missing position or width keeps its initializer.
			if (info.CanGetValue(nameof(_defaultValueVisible), typeof(bool))) { _defaultValueVisible = info.GetBoolean(nameof(_defaultValueVisible)); } else { _defaultValueVisible = false; }
			if (info.CanGetValue(nameof(_defaultValueDisplayIndex), typeof(uint))) { _defaultValueDisplayIndex = info.GetUInt32(nameof(_defaultValueDisplayIndex)); }
			if (info.CanGetValue(nameof(_defaultValueWidth), typeof(double))) { _defaultValueWidth = info.GetDouble(nameof(_defaultValueWidth)); }
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// All 21 values are written unconditionally, including the default value entries that
			// the reader treats as optional.
			info.AddValue(nameof(_identifierVisible), _identifierVisible);
			info.AddValue(nameof(_identifierDisplayIndex), _identifierDisplayIndex);
			info.AddValue(nameof(_identifierWidth), _identifierWidth);
			info.AddValue(nameof(_valueVisible), _valueVisible);
			info.AddValue(nameof(_valueDisplayIndex), _valueDisplayIndex);
			info.AddValue(nameof(_valueWidth), _valueWidth);
			info.AddValue(nameof(_unitsVisible), _unitsVisible);
			info.AddValue(nameof(_unitsDisplayIndex), _unitsDisplayIndex);
			info.AddValue(nameof(_unitsWidth), _unitsWidth);
			info.AddValue(nameof(_descriptionVisible), _descriptionVisible);
			info.AddValue(nameof(_descriptionDisplayIndex), _descriptionDisplayIndex);
			info.AddValue(nameof(_descriptionWidth), _descriptionWidth);
			info.AddValue(nameof(_helpVisible), _helpVisible);
			info.AddValue(nameof(_helpDisplayIndex), _helpDisplayIndex);
			info.AddValue(nameof(_helpWidth), _helpWidth);
			info.AddValue(nameof(_parameterNameVisible), _parameterNameVisible);
			info.AddValue(nameof(_parameterNameDisplayIndex), _parameterNameDisplayIndex);
			info.AddValue(nameof(_parameterNameWidth), _parameterNameWidth);
			info.AddValue(nameof(_defaultValueVisible), _defaultValueVisible);
			info.AddValue(nameof(_defaultValueDisplayIndex), _defaultValueDisplayIndex);
			info.AddValue(nameof(_defaultValueWidth), _defaultValueWidth);
		}

		#endregion ColumnsPorperties

		/// <summary>
		/// Returns a fresh instance, so every column carries the field initializer defaults.
		/// </summary>
		public static DataGridColumnsConfiguration GetDefaultDataLogColumnsConfiguration()
		{
			return new DataGridColumnsConfiguration();
		}

		/// <summary>
		/// The copy starts with no subscribers of its own, and later changes to either object do
		/// not reach the other.
		/// </summary>
		public DataGridColumnsConfiguration DeepCopy()
		{
			return new DataGridColumnsConfiguration(this);
		}

		/// <summary>
		/// The attribute targets the backing field so that handlers are not pulled into binary
		/// serialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public bool IdentifierVisible
		{
			get => _identifierVisible;
			set
			{
				_identifierVisible = value;
				// CallerMemberName supplies the property name, here IdentifierVisible.
				SignalPropertyChanged();
			}
		}

		/// <summary>
		/// Setting a position does not move any other column, so two columns can share one position
		/// until another change is made; IsValid reports that state.
		/// </summary>
		public uint IdentifierDisplayIndex
		{
			get => _identifierDisplayIndex;
			set
			{
				_identifierDisplayIndex = value;
				SignalPropertyChanged();
			}
		}

		/// <summary>
		/// Any double is accepted and stored as is, with no clamping.
		/// </summary>
		public double IdentifierWidth
		{
			get => _identifierWidth;
			set
			{
				_identifierWidth = value;
				SignalPropertyChanged();
			}
		}

		public bool ValueVisible
		{
			get => _valueVisible;
			set
			{
				_valueVisible = value;
				SignalPropertyChanged();
			}
		}

		public uint ValueDisplayIndex
		{
			get => _valueDisplayIndex;
			set
			{
				_valueDisplayIndex = value;
				SignalPropertyChanged();
			}
		}

		public double ValueWidth
		{
			get => _valueWidth;
			set
			{
				_valueWidth = value;
				SignalPropertyChanged();
			}
		}

		public bool UnitsVisible
		{
			get => _unitsVisible;
			set
			{
				_unitsVisible = value;
				SignalPropertyChanged();
			}
		}

		public uint UnitsDisplayIndex
		{
			get => _unitsDisplayIndex;
			set
			{
				_unitsDisplayIndex = value;
				SignalPropertyChanged();
			}
		}

		public double UnitsWidth
		{
			get => _unitsWidth;
			set
			{
				_unitsWidth = value;
				SignalPropertyChanged();
			}
		}

		public bool DescriptionVisible
		{
			get => _descriptionVisible;
			set
			{
				_descriptionVisible = value;
				SignalPropertyChanged();
			}
		}

		public uint DescriptionDisplayIndex
		{
			get => _descriptionDisplayIndex;
			set
			{
				_descriptionDisplayIndex = value;
				SignalPropertyChanged();
			}
		}

		public double DescriptionWidth
		{
			get => _descriptionWidth;
			set
			{
				_descriptionWidth = value;
				SignalPropertyChanged();
			}
		}

		public bool HelpVisible
		{
			get => _helpVisible;
			set
			{
				_helpVisible = value;
				SignalPropertyChanged();
			}
		}

		public uint HelpDisplayIndex
		{
			get => _helpDisplayIndex;
			set
			{
				_helpDisplayIndex = value;
				SignalPropertyChanged();
			}
		}

		public double HelpWidth
		{
			get => _helpWidth;
			set
			{
				_helpWidth = value;
				SignalPropertyChanged();
			}
		}

		public bool ParameterNameVisible
		{
			get => _parameterNameVisible;
			set
			{
				_parameterNameVisible = value;
				SignalPropertyChanged();
			}
		}

		public uint ParameterNameDisplayIndex
		{
			get => _parameterNameDisplayIndex;
			set
			{
				_parameterNameDisplayIndex = value;
				SignalPropertyChanged();
			}
		}

		public double ParameterNameWidth
		{
			get => _parameterNameWidth;
			set
			{
				_parameterNameWidth = value;
				SignalPropertyChanged();
			}
		}

		/// <summary>
		/// Reading binary data under a tool kit document context forces this to false.
		/// </summary>
		public bool DefaultValueVisible
		{
			get => _defaultValueVisible;
			set
			{
				_defaultValueVisible = value;
				SignalPropertyChanged();
			}
		}

		public uint DefaultValueDisplayIndex
		{
			get => _defaultValueDisplayIndex;
			set
			{
				_defaultValueDisplayIndex = value;
				SignalPropertyChanged();
			}
		}

		public double DefaultValueWidth
		{
			get => _defaultValueWidth;
			set
			{
				_defaultValueWidth = value;
				SignalPropertyChanged();
			}
		}

		/// <summary>
		/// Each visibility and width is assigned only when it differs, so only real changes raise
		/// PropertyChanged; widths are compared with exact double equality.
		/// </summary>
		public void Update(DataGridColumnsConfiguration other)
		{
			if (IdentifierVisible != other.IdentifierVisible)
			{
				IdentifierVisible = other.IdentifierVisible;
			}
			if (IdentifierWidth != other.IdentifierWidth)
			{
				IdentifierWidth = other.IdentifierWidth;
			}
			if (ValueVisible != other.ValueVisible)
			{
				ValueVisible = other.ValueVisible;
			}
			if (ValueWidth != other.ValueWidth)
			{
				ValueWidth = other.ValueWidth;
			}
			if (UnitsVisible != other.UnitsVisible)
			{
				UnitsVisible = other.UnitsVisible;
			}
			if (UnitsWidth != other.UnitsWidth)
			{
				UnitsWidth = other.UnitsWidth;
			}
			if (DescriptionVisible != other.DescriptionVisible)
			{
				DescriptionVisible = other.DescriptionVisible;
			}
			if (DescriptionWidth != other.DescriptionWidth)
			{
				DescriptionWidth = other.DescriptionWidth;
			}
			if (HelpVisible != other.HelpVisible)
			{
				HelpVisible = other.HelpVisible;
			}
			if (HelpWidth != other.HelpWidth)
			{
				HelpWidth = other.HelpWidth;
			}
			if (ParameterNameVisible != other.ParameterNameVisible)
			{
				ParameterNameVisible = other.ParameterNameVisible;
			}
			if (ParameterNameWidth != other.ParameterNameWidth)
			{
				ParameterNameWidth = other.ParameterNameWidth;
			}
			if (DefaultValueVisible != other.DefaultValueVisible)
			{
				DefaultValueVisible = other.DefaultValueVisible;
			}
			if (DefaultValueWidth != other.DefaultValueWidth)
			{
				DefaultValueWidth = other.DefaultValueWidth;
			}


			// Display positions are handled as a group: if any of the seven differs,
			// UpdateDisplayIndexes copies them over from the highest position down.
			if (!DisplayIndexesEquals(other))
			{
				UpdateDisplayIndexes(other);
			}
		}

		/// <summary>
		/// Equals the number of columns listed in IsValid and bounds the loop in
		/// UpdateDisplayIndexes.
		/// </summary>
		private const uint NumberOfColumns = 7;

		/// <summary>
		/// Fails when positions repeat or when any position equals seven. For example,
		/// 0,1,2,3,4,5,7 fails on the seven, and 0,1,2,3,4,5,5 fails on the repeat.
		/// </summary>
		public bool IsValid
		{
			get
			{
				List<uint> allDisplayIndexes = new List<uint>()
				{
					this.IdentifierDisplayIndex, this.ValueDisplayIndex, this.UnitsDisplayIndex,
					this.DescriptionDisplayIndex, this.HelpDisplayIndex, this.ParameterNameDisplayIndex,
					this.DefaultValueDisplayIndex
				};

				if (allDisplayIndexes.Contains(NumberOfColumns))
				{
					return false;
				}

				// Distinct collapses repeats, so a shorter count means at least two columns share
				// a position.
				if (allDisplayIndexes.Count != allDisplayIndexes.Distinct().Count())
				{
					return false;
				}

				return true;
			}
		}

		private void UpdateDisplayIndexes(DataGridColumnsConfiguration configuration)
		{

			// i is unsigned, so i >= 0 always holds. After the pass for 0, the decrement wraps to
			// uint.MaxValue, which fails i <= 6 and ends the loop after the passes for 6, 5 and so
			// on down to 0.
			for (uint i = NumberOfColumns - 1; i >= 0 && i <= NumberOfColumns - 1; --i)
			{
				// For each position, only the first column in this chain that holds it in the
				// source is updated, and a source column whose position lies outside 0 to 6 is not
				// copied.
				if (configuration.IdentifierDisplayIndex == i)
				{
					IdentifierDisplayIndex = i;
				}
				else if (configuration.ValueDisplayIndex == i)
				{
					ValueDisplayIndex = i;
				}
				else if (configuration.UnitsDisplayIndex == i)
				{
					UnitsDisplayIndex = i;
				}
				else if (configuration.DescriptionDisplayIndex == i)
				{
					DescriptionDisplayIndex = i;
				}
				else if (configuration.HelpDisplayIndex == i)
				{
					HelpDisplayIndex = i;
				}
				else if (configuration.ParameterNameDisplayIndex == i)
				{
					ParameterNameDisplayIndex = i;
				}
				else if (configuration.DefaultValueDisplayIndex == i)
				{
					DefaultValueDisplayIndex = i;
				}
			}
		}

		private bool DisplayIndexesEquals(DataGridColumnsConfiguration other)
		{
			// Returns false as soon as any of the seven positions differs; visibility and width
			// are not compared here.
			if (IdentifierDisplayIndex != other.IdentifierDisplayIndex ||
				ValueDisplayIndex != other.ValueDisplayIndex ||
				UnitsDisplayIndex != other.UnitsDisplayIndex ||
				DescriptionDisplayIndex != other.DescriptionDisplayIndex ||
				HelpDisplayIndex != other.HelpDisplayIndex ||
				ParameterNameDisplayIndex != other.ParameterNameDisplayIndex ||
				DefaultValueDisplayIndex != other.DefaultValueDisplayIndex
				)
			{
				return false;
			}

			return true;
		}

		protected void SignalPropertyChanged([CallerMemberName] string propertyName = "")
		{
			// With no subscribers, nothing is raised.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

}
