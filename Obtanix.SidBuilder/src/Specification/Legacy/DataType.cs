/*
 * Describes a legacy data type: a value string, a TypeValue, and the enumeration, string and bit
 * vector details, each created along with the object. The enumeration, string and bit vector
 * members have only getters, so callers fill them in place, and FindEnumeration looks up an
 * enumeration entry by name.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.SidBuilder.Specification.Legacy
{
    public class DataType
    {
        #region CONSTRUCTION

        public DataType() {}

        #endregion

        #region PUBLIC PROPERTIES

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public ValueType TypeValue
        {
            get { return _valueType; }
            set { _valueType = value; }
        }

		/// <summary>
		/// Returns the first entry whose Name equals the argument under case-sensitive ordinal
		/// comparison, or null when the list is empty or no entry matches.
		/// </summary>
		public EnumerationDataType FindEnumeration( string enumeration )
		{
			foreach( EnumerationDataType dataType in _enumType )
			{
				if( dataType.Name.Equals( enumeration ) )
				{
					return dataType;
				}
			}
			return null;
		}

        public List<EnumerationDataType> EnumType
        {
            get{ return _enumType; }
        }

        public StringDataType StringDataType
        {
            get { return _stringDataType; }
        }

        public BitVectorDataType BitVector
        {
            get { return _bitVector; }
        }

        #endregion

        #region DATA MEMBERS

        private string _value;
        private ValueType _valueType;
        private StringDataType _stringDataType = new StringDataType();
        private List<EnumerationDataType> _enumType = new List<EnumerationDataType>();
        private BitVectorDataType _bitVector = new BitVectorDataType();

        #endregion
    }
}
