/*
 * Holds one data item of a legacy specification. Its names, initial value, input limits and units
 * are plain strings with no parsing or checks. It also holds an access value and a DataType, which
 * starts as a new empty instance, so DataType is never null unless a caller sets it to null.
 */
namespace Obtanix.SidBuilder.Specification.Legacy
{
    public class DataItem
    {
        #region CONSTRUCTION

        public DataItem() {}

        #endregion

        #region PUBLIC PROPERTIES

        public DataType DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public string ProgramDefinedName
        {
            get { return _programDefinedName; }
            set { _programDefinedName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Access Access
        {
            get { return _access; }
            set { _access = value; }
        }

        public string InitialValue     
        {
            get { return _initialValue; }
            set { _initialValue = value; }
        }

        public string InputMinimum     
        {
            get { return _inputMinimum; }
            set { _inputMinimum = value; }
        }

        public string InputMaximum
        {
            get { return _inputMaximum; }
            set { _inputMaximum = value; }
        }

        public string Units            
        {
            get { return _units; }
            set { _units = value; }
        }

        #endregion

        #region DATA MEMBERS

        private string _programDefinedName;
        private string _name;
        private Access _access;
        private string _initialValue;
        private string _inputMinimum;
        private string _inputMaximum;
        private string _units;
        /// <summary>
        /// Each item gets its own DataType, so two items share one only if a caller assigns the
        /// same instance to both.
        /// </summary>
        private DataType _dataType = new DataType();

        #endregion
    }
}
