/*
 * Header of a legacy specification, holding the SID name variable and the word size as plain
 * strings that are neither parsed nor checked here.
 */
namespace Obtanix.SidBuilder.Specification.Legacy
{
    public class ServiceInterfaceDefinitionSpecificationHeader
    {
        #region CONSTRUCTION

        public ServiceInterfaceDefinitionSpecificationHeader() {}

        #endregion

        #region PUBLIC PROPERTIES

        public string SIDNameVariable
        {
            get { return _sidNameVariable; }
            set { _sidNameVariable = value; }
        }

        public string WordSize
        {
            get { return _wordSize; }
            set { _wordSize = value; }
        }
        
        #endregion
	   
        #region DATA MEMBERS

        private string _sidNameVariable;
        private string _wordSize;

        #endregion
    }
}
