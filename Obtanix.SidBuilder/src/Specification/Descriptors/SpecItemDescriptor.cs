/*
 * Edits one parameter of a SID specification as a property-grid object: its name, access, data
 * type, security levels, initial value, range limits, units, description and non-volatile group.
 * An item is built from raw values, from another item, or from a library ParameterDescriptor,
 * whose enumerated integer type is wrapped by SetDataTypeDescriptor. The Property attributes on
 * Minimum, Maximum and Max % Change let the base PropertyTypeDescriptor hide those properties for
 * data types they don't fit. Access and InitialAccess together limit which access changes are
 * allowed, and any access other than ReadOnly fills missing range limits from the data type's
 * defaults. Validate reports problems with the initial value and range limits to an IUserMessages
 * object.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.SidBuilder.Editors;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    internal class SpecItemDescriptor : PropertyTypeDescriptor, IParameterDescriptor
    {
        /// <summary>
        /// EnsureValidRangeLimits runs last because it reads _access and _dataTypeDescriptor; an
        /// item that is not ReadOnly and is built with null limits gets the data type's default
        /// limits.
        /// </summary>
        public SpecItemDescriptor( string name, AccessType access, IDataTypeDescriptor dataTypeDescriptor,
            int readSecurityLevel, int writeSecurityLevel, TextValue initialValue,
            RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, string units,
            string description, uint nonVolatileGroupId )
        {
            _name = new ParameterName( name );
            _access = access;
            _initialAccess = access;
            _dataTypeDescriptor = dataTypeDescriptor;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _initialValue = initialValue;
            _minimum = minimum;
            _maximum = maximum;
            _units = units;
            _description = description;
            _nonVolatileGroupId = nonVolatileGroupId;
            EnsureValidRangeLimits();
        }

        /// <summary>
        /// Takes every value as is, including the source's initial access, and does not fill
        /// missing limits, so the new item keeps any null limits its source had.
        /// </summary>
        public SpecItemDescriptor( SpecItemDescriptor descriptor )
        {
            _name = descriptor.Name;
            _access = descriptor.Access;
           
            _initialAccess = descriptor._initialAccess;
            _dataTypeDescriptor = descriptor.DataTypeDescriptor;
            _readSecurityLevel = descriptor.ReadSecurityLevel;
            _writeSecurityLevel = descriptor.WriteSecurityLevel;
            _initialValue = descriptor.InitialValue;
            _minimum = descriptor.Minimum;
            _maximum = descriptor.Maximum;
            _units = descriptor.Units;
            _description = descriptor.Description;
            _nonVolatileGroupId = descriptor.NonVolatileGroupId;
        }

		/// <summary>
		/// Sets the initial access from the descriptor's access, so the Access setter can later
		/// refuse writable access for a parameter that came in as ReadOnly.
		/// </summary>
		public SpecItemDescriptor( ParameterDescriptor descriptor, SidSpecDocument sidSpecDoc )
		{
			_name = descriptor.Name;
			_access = (AccessType)descriptor.Access;
			
			_initialAccess = (AccessType)descriptor.Access;
			// Must run before the limit defaults below, which read the stored data type.
			SetDataTypeDescriptor( descriptor.DataTypeDescriptor, sidSpecDoc );
			_readSecurityLevel = descriptor.ReadSecurityLevel;
			_writeSecurityLevel = descriptor.WriteSecurityLevel;
			_initialValue = descriptor.InitialValue;
			_minimum = descriptor.Minimum;
			_maximum = descriptor.Maximum;
			// Unlike EnsureValidRangeLimits, this fills missing limits for every access type,
			// ReadOnly included.
			if(_minimum == null)
			{
				_minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();
			}

			if (_maximum == null)
			{
				_maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();
			}
			_units = descriptor.Units;
			_description = descriptor.Description;
			_nonVolatileGroupId = descriptor.NonVolatileGroupId;
		}

        #region PUBLIC PROPERTIES

        // The category ends in a space so that it differs from the Description property's label:
        // Mono's PropertyGrid files a property under the row whose label equals its category.
        [Category("Description ")]
        [Description("The name of the item.")]
        [ReadOnly(true)]
        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Category("Constraints")]
        [Description("The access constraint of the item.\n" +
            "ReadOnly: Cannot be written\n" +
            "ReadWrite: Can be read or written\n" +
            "DeviceOnlyWrite: Can only be written to the device; not included in settings.\n" +
            "HiddenWrite: Not displayed to the user but is included in settings.\n" +
            "HiddenRead: Not displayed to the user but is included for computed parameter's base parameter.\n" +
            "DeviceOnlyHiddenWrite: Not displayed to the user but is included for computed parameter's base parameter; not included in Settings.")]
        [DefaultValue(AccessType.ReadWrite)]
        public AccessType Access
        {
            get
            {
                return _access;
            }
            set
            {	
                //check if the device allows the user to change the access type.  If the device
                //only allows the parameter to be read, the user cannot change the access.
                switch(value)
                {
                    // For example, an item imported as ReadOnly accepts HiddenRead but throws on
                    // ReadWrite, and _access is left unchanged.
                    case AccessType.ReadOnly:
                    case AccessType.HiddenRead:
                    {
                        break;
                    }
                    default:
                    {
                        if(_initialAccess == AccessType.ReadOnly)
                        {
                            throw new ArgumentException( "Value cannot be " + value + " because" 
                                + " the device only supports ReadOnly access for this parameter" );
                        }
                        break;
                    }
                }
                _access = value;
                // HiddenRead also counts as not ReadOnly here, so switching to it fills in missing
                // limits.
                if( _access != AccessType.ReadOnly )
                {
                    //Editable parameters need to be assigned min and max values so the user can't
                    //set the value out of these bounds.
                    if( Minimum == null )
                    {
                        Minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();
                    }
                    if( Maximum == null )
                    {
                        Maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();
                    }
                }
            }
        }
        /// <summary>
        /// Hidden from the grid; changing it changes which values the Access setter accepts.
        /// </summary>
        [Browsable( false )]
        public AccessType InitialAccess
        {
            get
            {
                return _initialAccess;
            }
            set 
            {
                _initialAccess = value;
            }
        }

        [Browsable( false )]
        public IDataTypeDescriptor DataTypeDescriptor
        {
            get { return _dataTypeDescriptor; }
        }

        /// <summary>
        /// Only the enumerated integer type from the Obtanix.Sid library is wrapped in the
        /// builder's own type; other types are stored as given.
        /// </summary>
        public void SetDataTypeDescriptor( IDataTypeDescriptor newDataType, SidSpecDocument sidSpecDoc )
        {
	        if ( newDataType is Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor)
            {
                // The wrapper is built from the library descriptor together with the owning
                // document.
                _dataTypeDescriptor = 
					new EnumeratedIntegerDescriptor((Obtanix.Sid.Descriptors.EnumeratedIntegerDescriptor)newDataType, sidSpecDoc );
            }
            else
            {
                _dataTypeDescriptor = newDataType;
            }
            
        }

        [Editor( typeof( DataTypeDescriptorEditor ),typeof( UITypeEditor ) )]
        [Category( "Description " )]
        [Description( "The data type of the item." )]
        public DataTypeProperty DataType
        {
            // Each read returns a new wrapper for the DataTypeDescriptorEditor to work on; the
            // setter stores the wrapped descriptor directly, without the wrapping
            // SetDataTypeDescriptor does and without refreshing the range limits.
            get { return new DataTypeProperty(_dataTypeDescriptor); }
            set { _dataTypeDescriptor = value.DataTypeDescriptor; }
        }

        [Category( "Constraints" )]
        [Description( "The level that a user must be logged into in order to read this item's value." )]
        [DefaultValue( 0 )]
        public int ReadSecurityLevel
        {
            get
            {
                return _readSecurityLevel;
            }
            set
            {
                // Accepts 0 through 255, the byte range named in the message; a value such as 256
                // or -1 throws a plain Exception and keeps the old level.
                if( ( value > 255 ) || ( value < 0 ) )
                {
                    throw new Exception( string.Format( "The value {0} is out of range.  The range is between {1} and {2}.", value, byte.MinValue, byte.MaxValue ) );
                }
                _readSecurityLevel = value;
            }
        }

        [Category( "Constraints" )]
        [Description("The level that a user must be logged into in order to write this item's value." )]
        [DefaultValue( 0 )]
        public int WriteSecurityLevel
        {
            get
            {
                return _writeSecurityLevel;
            }
            set
            {
                // Follows the same 0 to 255 rule as ReadSecurityLevel.
                if( ( value > 255 ) || ( value < 0 ) )
                {
                    throw new Exception( string.Format( "The value {0} is out of range.  The range is between {1} and {2}.", value, byte.MinValue, byte.MaxValue ) );
                }
                _writeSecurityLevel = value;
            }
        }

        /// <summary>
        /// The <see cref="InitialValue"/> of the item.
        /// </summary>
        [Category( "Interface" )]
        [Description( "The initial value that this item will have in offline editing." )]
        public TextValue InitialValue
        {
            get { return _initialValue; }
			set
			{
				_initialValue = value;
			}
        }

        /// <summary>
        /// The <see cref="Maximum"/> value of the item.
        /// </summary>
        [Category( "Constraints" )]
        [Description( "The maximum allowed value entered by the user." )]
        [Property( new Type[] { typeof(FixedRealDescriptor), typeof(FloatDescriptor), 
            typeof(IntegerDescriptor), typeof( EnumeratedIntegerDescriptor ), typeof( MultiParameterArrayDescriptor )} )]
        public RangeLimitDescriptor Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        /// <summary>
        /// The <see cref="Minimum"/> value of the item.
        /// </summary>
        [Category( "Constraints" )]
        [Description( "The minimum allowed value entered by the user." )]
        [Property( new Type[] { typeof(FixedRealDescriptor), typeof( FloatDescriptor ), 
            typeof( IntegerDescriptor ), typeof(EnumeratedIntegerDescriptor ), typeof( MultiParameterArrayDescriptor ) } )]
        public RangeLimitDescriptor Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        /// <summary>
        /// The maximum amount in percentage by which the parameter value can be changed.
        /// </summary>
        [Category( "Constraints" )]
        [DisplayName( "Max % Change" )]
        [Description( "The maximum allowed change as a percentage of the parameter's current value.  This is used with up/down buttons." )]
        [Property(new Type[] { typeof( FixedRealDescriptor ), typeof( FloatDescriptor ), typeof( IntegerDescriptor ) } )]
        public uint MaximumPercentChange
        {
            // The value is stored on the data type itself, not on this item; when the data type is
            // not an INumericDescriptor, both accessors throw InvalidCastException, and the
            // Property attribute keeps the grid from showing this property in that case.
            set { ((INumericDescriptor)_dataTypeDescriptor).MaximumPercentageChange = value; }
            get { return ((INumericDescriptor)_dataTypeDescriptor).MaximumPercentageChange; }
        }


        /// <summary>
        /// The <see cref="Units"/> of the item.
        /// </summary>
        [Category( "Interface" )]
        [Description( "The units of measurement for this item. i.e. RPM" )]
        [DefaultValue("")]
        public string Units
        {
            get { return _units; }
            set { _units = value; }
        }

        /// <summary>
        /// The <see cref="Description"/> of the item.
        /// </summary>
        [Category( "Interface" )]
        [Description( "A user friendly name for this item.") ]
        [DefaultValue("")]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [Category( "Constraints" )]
        [Description("The non volatile group id to be used when saving this item to non volatile memory.")]
        [DefaultValue(0)]
        public uint NonVolatileGroupId
        {
            get { return _nonVolatileGroupId; }
            set { _nonVolatileGroupId = value; }
        }

        #endregion
        #region COMPUTED PROPERTIES

		public bool IsSetting
		{
			get 
			{ 
				// Only ReadWrite and HiddenWrite count as settings, which matches the Access
				// descriptions of what settings include.
				return ( (_access == AccessType.ReadWrite) || (_access == AccessType.HiddenWrite ) ); 
			}
		}

        public bool IsHidden
        {
            get
            {
                // An item with HiddenWrite access is both hidden and a setting.
                return ( ( _access == AccessType.HiddenRead ) || ( _access == AccessType.HiddenWrite )
                            || ( _access == AccessType.DeviceOnlyHiddenWrite ) );
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Called by the first constructor and by Validate for enumerated types; a ReadOnly item
        /// keeps null limits.
        /// </summary>
        private void EnsureValidRangeLimits()
        {
            if( _access != AccessType.ReadOnly )
            {
                if( _minimum == null )
                {
                    _minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();
                }
                if( _maximum == null )
                {
                    _maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();
                }
            }
        }
        #endregion

        #region OVERRIDES

        public override string ToString()
        {
            return _name.DisplayName;
        }

        #endregion

        #region Properties

        public bool SupportsTextSearch
        {
            get
            {
                // Always false for spec items.
                return false;
            }
        }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Validation of a specItemDescriptor.  Error strings are
        /// reported to an <see cref="IUserMessages"/>.
        /// </summary>
		public virtual void Validate( IUserMessages messages )
		{	
            // These four access types end validation with no messages, so the initial value and
            // limits of a read-only or device-only item are never checked.
            if((_access == AccessType.ReadOnly) || (_access == AccessType.HiddenRead) 
                || (_access == AccessType.DeviceOnlyWrite)|| (_access == AccessType.DeviceOnlyHiddenWrite))
            {
                return;
            }
            
            // A missing initial value is only a warning, while an initial value that is present
            // but doesn't parse under the data type is an error.
            if(_initialValue == null)
            {
                messages.AddWarning( "Parameter " + _name.DisplayName + " has "+_access+" access and no initial value." +
                        "  Users will not be allowed to create settings from SID defaults." );
            }
            else if(! _dataTypeDescriptor.CanParse( _initialValue ) )
            {
				messages.AddError( "Parameter " + _name.DisplayName + "'s initial value is not valid." );
            }
			// For enumerated types, Validate itself fills null limits and then checks that the
			// initial value is one of the enumeration's used values.
			if(_dataTypeDescriptor is EnumeratedIntegerDescriptor)
			{
                //Enum values do not have a minimum or maximum, but they are still serialized in the SID
                EnsureValidRangeLimits();
				//Enum values are stored are integer representations of the enumeration.
				//The Initial value should be a label string in the enumeration list.
				if((_initialValue != null) 
					&& !((EnumeratedIntegerDescriptor)_dataTypeDescriptor).IsValueUsed( _initialValue ) )
				{
					messages.AddError( "Parameter " + _name.DisplayName + "'s initial value is an enumeration value that is not used.");
				}
			}
			else if( !(_dataTypeDescriptor is BooleanDescriptor ) && !(_dataTypeDescriptor is StringDescriptor ) )
			{
                //Only boolean values don't need a range limit.  All other numbers must have them.
				IDataTypeDescriptor dataTypeToTest = _dataTypeDescriptor is IArrayDescriptor 
                    ? ((IArrayDescriptor)_dataTypeDescriptor).DataTypeDescriptor 
                    : _dataTypeDescriptor;
				// For an array, the limits are parsed with the element type, so the limits of an
				// integer array are checked as integers.
				ValidateRangeContraint( dataTypeToTest, messages );

			}
		}

        /// <summary>
        /// The wrapper that the DataType property hands to the grid; the public field and
        /// Descriptor return the same reference, and ToString gives the text the grid displays.
        /// </summary>
        public class DataTypeProperty
        {
            public IDataTypeDescriptor DataTypeDescriptor;

            public DataTypeProperty( IDataTypeDescriptor descriptor)
            {
                DataTypeDescriptor = descriptor;
            }
            
            public IDataTypeDescriptor Descriptor
            {
                get {return this.DataTypeDescriptor; }
            }
            
            public override string ToString()
            {
                return DataTypeDescriptor.ToString();
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// A missing limit is an error; a limit whose ConstantValue is null passes without a parse
        /// check, and only a non-null ConstantValue must parse under the given type. The minimum
        /// and maximum are checked separately, so both can be reported at once.
        /// </summary>
        private void ValidateRangeContraint( IDataTypeDescriptor dataType, IUserMessages messages )
		{
			if(_minimum == null)
			{
				messages.AddError("Parameter " + _name.DisplayName + " has " + _access + " access but the minimum value is not set.");
			}
			else if((_minimum.ConstantValue != null) && ! dataType.CanParse( _minimum.ConstantValue ) )
			{
				messages.AddError( "Parameter " + _name.DisplayName + "'s minimum value is invalid.");
			}
			if(_maximum == null)
			{
				messages.AddError("Parameter " + _name.DisplayName + " has "+_access+" access but the maximum value is not set.");
			}
			else if((_maximum.ConstantValue != null) && ! dataType.CanParse( _maximum.ConstantValue ) )
			{
				messages.AddError("Parameter " + _name.DisplayName + "'s maximum value is invalid.");
			}
		}

        #endregion

        #region DATA MEMBERS

        private ParameterName _name;
        private AccessType _access;
        /// <summary>
        /// After construction, only the InitialAccess setter changes this value.
        /// </summary>
        private AccessType _initialAccess;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private TextValue _initialValue;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
		private string _units;
		private string _description;

        private uint _nonVolatileGroupId = 0;
        #endregion
    }
}
