/*
 * Top level of a legacy specification: a header and the list of data items, both created with the
 * object. DataItem returns the list itself, so items are added through it, while the header can be
 * replaced.
 */
using System.Collections.Generic;

namespace Obtanix.SidBuilder.Specification.Legacy
{
    public class ServiceInterfaceDefinitionSpecification
    {
        #region CONSTRUCTION

        public ServiceInterfaceDefinitionSpecification() {}

        #endregion

        #region PUBLIC PROPERTIES

        public ServiceInterfaceDefinitionSpecificationHeader Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public List<DataItem> DataItem
        {
            get { return _dataItem; }
        }

        #endregion

        #region DATA MEMBERS

        private ServiceInterfaceDefinitionSpecificationHeader _header = new ServiceInterfaceDefinitionSpecificationHeader();
        private List<DataItem> _dataItem = new List<DataItem>();

        #endregion
    }
}
