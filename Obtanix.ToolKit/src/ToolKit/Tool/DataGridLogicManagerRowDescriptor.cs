using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Configurable DataGridRow entry describing a Logic Manager
    /// </summary>
    public class DataGridLogicManagerRowDescriptor : DataGridRowDescriptor
    {
        #region - Constructors -

        /// <summary>
        /// Instantiate a new DataGridLogicManagerRowDescriptor using the supplied parameters.
        /// </summary>
        /// <param name="toolParameterName">Tool Parameter Name for this DataGridRow</param>
        /// <param name="logicManagerDescriptor">Logic Manager Descriptor for this DataGridRow</param>
        /// <param name="descrPrvdr">Descriptor Provider</param>
        /// <param name="label">Offline DataGrid Row Label</param>
        /// <param name="editValueDelegate">Method called when this Row in DataGridControl is double clicked</param>
        /// <param name="endEditValueDelegate">Method called when editting is completed on this row in a DataGridControl</param>
        public DataGridLogicManagerRowDescriptor(ToolParameterName toolParameterName, LogicManagerDescriptor logicManagerDescriptor, IDescriptorProvider descrPrvdr, string label, Action<IControlDescriptor> editValueDelegate, Action endEditValueDelegate) :
                base(toolParameterName, label, logicManagerDescriptor, descrPrvdr, endEditValueDelegate)
        {
            this.EditValueDelegate = editValueDelegate;

            // The control takes the last segment of the logic manager's name as its caption.
            LogicManagerControlDescriptor lookupTable2DDescr = new LogicManagerControlDescriptor(new LocalizedString(logicManagerDescriptor.Name.LastSubName), toolParameterName, logicManagerDescriptor);
            // NaN size and location leave the control unsized and unplaced, so the hosting grid
            // decides where it goes and how big it is.
            lookupTable2DDescr.Size = new SerializableSize(double.NaN, double.NaN);
            lookupTable2DDescr.Location = new SerializablePoint(double.NaN, double.NaN);
            // The help text comes from the parameter's own description rather than a caption set
            // here.
            lookupTable2DDescr.HelpInformation.UseSidDescription = true;

            // The base class keeps the descriptor too, but this row exposes its own typed control
            // for the edit delegate.
            this.ControlDescriptor = lookupTable2DDescr;         
        
        }       

        #endregion

        #region - Overrides -

        /// <summary>
        /// The control descriptor is disposed before the base, while the base state it may use is
        /// still intact.
        /// </summary>
        public override void Dispose()
        {
            this.ControlDescriptor?.Dispose();
            base.Dispose();
        }

        #endregion

        #region - Properties -

        public Action<IControlDescriptor> EditValueDelegate { get; private set; }

        public IControlDescriptor ControlDescriptor { get; private set; }

        #endregion

        #region - Abstract Implementations -

        public override string ImageResourceKey
        {
            get { return "LogicMgrTreeXAML"; }
        }

        /// <summary>
        /// Search results are tagged with this row's image key, so matches show the logic manager
        /// icon.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return GetSearchableProperties(this.ImageResourceKey, parents);
        }

        #endregion
    }
}
