using System;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// LookupTableValue object for getting/setting values on a LookupTable parameter.
    /// </summary>
    public class LookupTableValue : IValue
    {
        /// <summary>
        /// The value cannot change after construction; the arrays themselves are still shared with
        /// the caller and are not copied.
        /// </summary>
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible[][] _indexArray;
        private readonly IConvertible[] _outputArray;

        public LookupTableValue(DateTime timeStamp, string errorMessage, IConvertible[][] indexArray, IConvertible[] outputArray)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _indexArray = indexArray;
            _outputArray = outputArray;
        }

        /// <summary>
        /// Creates a LookupTableValue with the given LookupTableParameter's index and output values
        /// </summary>
        /// <param name="lookupTableParameter">The LookupTableParameter that will own this LookupTableValue.</param>
        internal LookupTableValue(LookupTableParameter lookupTableParameter)
        {
            _timeStamp = DateTime.Now;
            _errorMessage = "";
            _indexArray = GetIndexArray(lookupTableParameter);
            _outputArray = GetOutputArray(lookupTableParameter);
        }

        /// <summary>
        /// Time when the data was read from the control
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        /// <summary>
        /// Error message field that contains any error message encountered when reading the parameter value
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// The values of the index arrays, with the first array containing the vertical values and the second containing horizontal values
        /// </summary>
        public IConvertible[][] IndexArray
        {
            get { return _indexArray; }
        }
        
        /// <summary>
        /// The values of the output array, one dimensional.
        /// </summary>
        public IConvertible[] OutputArray
        {
            get { return _outputArray; }
        }

        /// <summary>
        /// Returns value string
        /// </summary>
        public override string ToString()
        {
            // A null index array gives an empty string, and the output array is then ignored too.
            if (_indexArray == null)
            {
                return string.Empty;
            }

            StringBuilder buffer = new StringBuilder();
            // Null axes and null elements still add an empty ", " slot, so positions in the text
            // stay aligned.
            foreach (IConvertible[] array in _indexArray)
            {
                if (array == null)
                {
                    buffer.Append(", ");
                    continue;
                }

                foreach (IConvertible data in array)
                {
                    if (data == null)
                    {
                        buffer.Append(", ");
                        continue;
                    }

                    buffer.Append(data + ", ");
                }
            }

            foreach (IConvertible data in _outputArray)
            {
                if (data == null)
                {
                    buffer.Append(", ");
                    continue;
                }

                buffer.Append(data + ", ");
            }

            // Drops the final ", ". With index {1,2} and output {3} this gives "1, 2, 3". If both
            // index and output are empty arrays, the length is 0 and this throws.
            return buffer.ToString(0, buffer.Length - 2);
        }

        /// <summary>
        /// Gets the vertical index array with the given type
        /// </summary>
        public T[] GetVerticalIndexArray<T>() where T : IConvertible
        {
            // Axis 0 is the vertical axis. This throws if _indexArray is null or empty.
            T[] array = new T[_indexArray[0].Length];
            for (int i = 0; i < _indexArray[0].Length; i++)
            {
                // Convert.ChangeType throws when an element cannot be converted or is out of range
                // for T, such as a negative value to uint.
                array[i] = (T)Convert.ChangeType(_indexArray[0][i], typeof(T));
            }

            return array;
        }
        /// <summary>
        /// Gets the horizontal index array with the given type
        /// </summary>
        public T[] GetHorizontalIndexArray<T>() where T : IConvertible
        {
            // A one-dimensional table has no horizontal axis, so this returns null rather than
            // throwing.
            if (_indexArray.Length == 1)
            {
                return null;
            }

            T[] array = new T[_indexArray[1].Length];
            for (int i = 0; i < _indexArray[1].Length; i++)
            {
                array[i] = (T)Convert.ChangeType(_indexArray[1][i], typeof(T));
            }

            return array;
        }
        /// <summary>
        /// Gets the output array with the given type
        /// </summary>
        public T[] GetOutputArray<T>() where T : IConvertible
        {
            T[] array = new T[_outputArray.Length];
            for (int i = 0; i < _outputArray.Length; i++)
            {
                array[i] = (T)Convert.ChangeType(_outputArray[i], typeof(T));
            }

            return array;
        }

        #region Helper

        private IConvertible[][] GetIndexArray(LookupTableParameter parameter)
        {
            // Sized by the parameter's index arrays, while the loop goes over the descriptor's
            // list, so both must have the same count and order.
            IConvertible[][] indexArray = new IConvertible[parameter.IndexArrays.Length][];

            int count = 0;
            foreach (ParameterDescriptor indexArrayDescriptor in parameter.Descriptor.IndexArrayDescriptors)
            {
                // Each axis's text value is parsed by its own descriptor's data type; the as-casts
                // assume compound types.
                indexArray[count] = (indexArrayDescriptor.DataTypeDescriptor as ICompoundDataTypeDescriptor).ConvertToPrimitive(
                    (parameter.IndexArrays[count] as IBasicOrArrayParameter).TextValue);

                count++;
            }

            return indexArray;
        }

        private IConvertible[] GetOutputArray(LookupTableParameter parameter)
        {
            return (parameter.Descriptor.OutputArrayDescriptor.DataTypeDescriptor as ICompoundDataTypeDescriptor).ConvertToPrimitive(
                (parameter.OutputArray as IBasicOrArrayParameter).TextValue);
        }

        #endregion Helper
    }
}
