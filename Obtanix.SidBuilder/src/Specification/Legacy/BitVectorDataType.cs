/*
 * Holds a legacy bit vector type: the name of the base type it exposes and the list of bit value
 * names. The list is created with the object and has only a getter, so callers fill it in place.
 */
using System.Collections.Generic;

namespace Obtanix.SidBuilder.Specification.Legacy
{
    public class BitVectorDataType
    {
        #region CONSTRUCTION

        public BitVectorDataType() {}

        #endregion

        #region PUBLIC PROPERTIES

        public string ExposeBaseType
        {
            get { return _exposeBaseType; }
            set { _exposeBaseType = value; }
        }

        public List<string> BitValues
        {
            get { return _bitValues; }
        }

        #endregion

        #region DATA MEMBERS

        private string _exposeBaseType;
        private List<string> _bitValues = new List<string>();

        #endregion
    }
}
