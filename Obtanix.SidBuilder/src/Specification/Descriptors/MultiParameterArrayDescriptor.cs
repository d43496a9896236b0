/*
 * Describes the data type of a multi-parameter array: an ordered list of element descriptors, each
 * with its own data type, plus an optional expression. The array reports one element type through
 * DataTypeDescriptor, full-precision float when the expression has an effect and otherwise the
 * first element's type, and parsing, formatting and primitive queries delegate to it. Values are
 * TextValues with one element per array entry, and space-delimited text is split into elements
 * when needed. Byte count and conversion to primitives work element by element, and Validate
 * checks that elements exist and share one descriptor class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Editors;
using Obtanix.Utility;

namespace Obtanix.SidBuilder.Specification.Descriptors {
    // Multiparameter array of singular parameters

	internal class MultiParameterArrayDescriptor : IArrayDescriptor, INumericDescriptor {
        private List<MultiParamArrayElementDescriptor> _elementDescriptors;
		private ExpressionDescriptor _expression;

        private bool _isMonotonicRestricted;


        // constructor used for GUI generated descriptors
        public MultiParameterArrayDescriptor( List<MultiParamArrayElementDescriptor> elementDescriptors, ExpressionDescriptor expression) {
            _elementDescriptors = elementDescriptors;
			_expression = expression;
        }


		[Editor(typeof(ArrayEditor), typeof(UITypeEditor))]
        public List<MultiParamArrayElementDescriptor> ElementDescriptors {
            get { return _elementDescriptors; }
            set { _elementDescriptors = value; }
        }

        #region IArrayDescriptor Members
		[Browsable(false)]
        public int Size {
            // Every value accepted by CanParse or ConvertToPrimitive must have exactly this many
            // elements.
            get { return _elementDescriptors.Count; }
        }

		[Browsable(false)]
		public IDataTypeDescriptor DataTypeDescriptor {
			get {
				// Does the array have an expression?
				if (_expression != null && _expression.HasAnEffect ) {
					// With an effective expression the whole array reports full-precision float,
					// whatever the element types are.
					return new FloatDescriptor( FloatDescriptor.PrecisionEnum.Full );
				}
                // The list indexer throws on an empty element list; Validate reports that case as
                // an error.
                return _elementDescriptors[0].DataType;
			}
		}
		#endregion

        public ExpressionDescriptor Expression {
			get { return _expression; }
            set { _expression = value;}
		}

        public bool IsMonotonicRestricted {
            get { return _isMonotonicRestricted; }
            set { _isMonotonicRestricted = value;}
        }

        #region IDataTypeDescriptor Members

        public TextValue UserToDevice(TextValue userValue) {
            throw new NotImplementedException();
        }

        public TextValue DeviceToUser(TextValue deviceValue, string format, CultureInfo cultureInfo) {
            throw new NotImplementedException();
        }

        public IDataTypeDescriptor DeviceDataType {
            get { throw new NotImplementedException(); }
        }

        public int ByteCount {
            get {
                int byteCount = 0;
                // Sums each element's own type size, not the reported array type: elements of 2, 2
                // and 4 bytes give 8, and an empty array gives 0.
                foreach (MultiParamArrayElementDescriptor mpae in _elementDescriptors) {
                    byteCount += mpae.DataType.ByteCount;
                }
                return byteCount;
            }
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit() {
            // Uses the first element's type even when an expression makes the array report float.
            return _elementDescriptors[0].DataType.DefaultMinimumRangeLimit();
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit() {
            return _elementDescriptors[0].DataType.DefaultMaximumRangeLimit();
        }
		/// <summary>
		/// Checks each element of the array can be parsed by the element specific DataTypeDescriptor.
		/// </summary>
        public bool CanParse(TextValue inputValue) {
            // the InitialValues in the spec and the user values from the HMI are space delimited.
            // the user values from the HMI are space delimited but need synthesized to an array
            
            if ( inputValue == null ) {
                return false;
            }
            // A value that already has one element per entry is used as is; otherwise its text is
            // split on spaces, so "1 2 3" arriving as one element becomes three for a
            // three-element array.
            TextValue value = (inputValue.ElementCount == _elementDescriptors.Count) ? inputValue : TextValue.FromSpaceDelimited( inputValue.ToString() );

            // Text that still has the wrong count after splitting, such as "1 2" for three
            // elements, fails.
            if ( value.ElementCount != _elementDescriptors.Count ) {
                return false;
            }
            foreach ( var element in value.Elements ) {
                // Each element is checked against the array-wide type from DataTypeDescriptor, not
                // against its own element descriptor.
                if ( ! DataTypeDescriptor.CanParse( element ) ) {
                    return false;
                }
            }
            return true;
        }

        public bool IsPartialInputValid( TextValue value ) {
            return DataTypeDescriptor.IsPartialInputValid(value);
        }

        public string Format(TextValue value, string numberFormat, IFormatProvider provider) {
            // Delegates to the array-wide type, which must implement INumericDescriptor for the
            // cast to succeed.
            return ((INumericDescriptor)DataTypeDescriptor).Format(value, numberFormat, provider);
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum) {
            return ! DefaultMinimumRangeLimit().Equals(minimum) ||  ! DefaultMaximumRangeLimit().Equals( maximum );
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream) {
            throw new NotImplementedException();
        }

        public TextValue ReadValueFromStream(DataStream dataStream) {
            throw new NotImplementedException();
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream) {
            throw new NotImplementedException();
        }

        public int Compare(TextValue value1, TextValue value2) {
            throw new NotImplementedException( "Can't compare MultiParameterArray values" );
        }

		public virtual string FormatValue( IFormattable value, CultureInfo cultureInfo ){
			return ((INumericDescriptor)DataTypeDescriptor).FormatValue( value, cultureInfo );
		}

		public string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo) {
			// Results keep the input order and length, and an empty input gives an empty array.
			string[] assembledValue = new string[values.Length];
			for (int index = 0; index < values.Length; index++) {
				assembledValue[index] = (FormatValue( values[index], cultureInfo ));
			}
			return assembledValue;
		}

		/// <summary>
		/// User values are space delimited. Parses and throws an exception if any element of the
		/// array doesn't parse for its associated DataTypeDescriptor.
		/// </summary>
        public TextValue CreateValue(string value) {
            // Always splits on spaces before checking, whereas CanParse first tries the value as
            // it is given.
            TextValue createdValue = TextValue.FromSpaceDelimited( value );
            // if there are not the right number of elements this will be false also.
            if ( !CanParse( createdValue ) ) {
                throw new ArgumentException("Invalid value");
            }
            return createdValue;
        }

        public bool SupportsTextSearch {
            get { return false; }
        }

		public Type PrimitiveType	 {
			get {
				return DataTypeDescriptor.PrimitiveType;
			}
		}

		public object PrimitiveSampleValue {
			get {
				return DataTypeDescriptor.PrimitiveSampleValue;
			}
		}

        /// <summary>
        /// Array of output primitives
        /// </summary>
        public IConvertible[] ConvertToPrimitive( TextValue value ) {
            // No space splitting happens here: the value must already hold one element per array
            // entry.
            if ( _elementDescriptors.Count != value.ElementCount ) {
                throw new ArgumentException("Specified value does not match size of array.");
            }
            var values = new List<IConvertible>();
            for ( int index = 0; index < value.ElementCount; index++ ) {
                // Each element is converted by the descriptor at the same index, so elements of
                // different types convert separately.
                values.Add( ( (IBasicDataTypeDescriptor)_elementDescriptors[index] ).ConvertToPrimitive( value[index] ) );
            }
            return values.ToArray();
        }
        #endregion

        public void Validate( string messagePrefix, IUserMessages messages ) {
            // An empty array gets this error, and the type loop below then has nothing to check.
            if ( ElementDescriptors.Count == 0 ) {
                messages.AddError( messagePrefix + "array does not have any elements." );
            }
            foreach ( MultiParamArrayElementDescriptor mpae in ElementDescriptors ) {
                // Compares only the runtime classes of the data type descriptors through GetType,
                // not their Equals.
                if ( mpae.DataType.GetType() != ElementDescriptors[0].DataType.GetType() ) {
                    messages.AddError( messagePrefix + "array elements must be the same type." );
                    // don't want to say every one is different...
                    break;
                }
            }
        }
        
        public string Increment( TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage ) {
            throw new Exception( "The method or operation is not implemented." );
        }

        public string Decrement( TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage ) {
            throw new Exception( "The method or operation is not implemented." );
        }

        public string Add( TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue ) {
            throw new Exception( "The method or operation is not implemented." );
        }

        public string Subtract( TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue ) {
            throw new Exception( "The method or operation is not implemented." );
        }

        public string Multiply( TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue ) {
            throw new Exception( "The method or operation is not implemented." );
        }

        public string Divide( TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue ) {
            throw new Exception( "The method or operation is not implemented." );
        }

        public uint MaximumPercentageChange {
            get {
                throw new Exception("The method or operation is not implemented.");
            }
            set {
                throw new Exception("The method or operation is not implemented.");
            }
        }
    }
}
