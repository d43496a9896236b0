/*
 * Pairs a name with a value string for one legacy enumeration entry; DataType.FindEnumeration
 * looks entries up by Name.
 */
namespace Obtanix.SidBuilder.Specification.Legacy
{
    public class EnumerationDataType
    {
        #region CONSTRUCTION

        public EnumerationDataType() {}

        #endregion

        #region PUBLIC PROPERTIES

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion

        #region DATA MEMBERS

        private string _name;
        private string _value;

        #endregion
    }
}
